/*
 * Shows the consent error dialog when entered, with texts chosen from the context's ConsentResult.
 * The first failure offers Cancel and Retry, where Retry switches to the retry state, which sends
 * the answers again. Later failures offer only OK, which also cancels the consent flow through the
 * consent manager. Closing the dialog moves the context to Done.
 */
using System;
using System.Collections.Generic;
using Gandalf.Classes;
using Gandalf.ViewModels;
using Model.Consent;
using MvvmCross.Core.ViewModels;

namespace Gandalf.Consent.States
{
	public class FailedState : ConsentState
	{
		#region ctor / dtor / fields
		public FailedState(ConsentContext consentContext):base(consentContext)
        {
            // The context reuses one instance of this state, so only the first failure of a run
            // counts as first.
            IsFirstError = true;
            RetryCommand = new MvxCommand(Retry);
            CancelCommand = new MvxCommand(Cancel);

        }
        #endregion

        #region Properties
        private MvxCommand RetryCommand { get; set; }
        private MvxCommand CancelCommand { get; set; }
        private bool IsFirstError { get; set; }
		#endregion

        #region Methods
        private void SetFirstTimeError()
        {
            IsFirstError = false;
        }

		private void Retry()
		{
			_consentContext.ChangeState(_consentContext.Retry);
		}

        private void Cancel()
        {
            _consentManager.AbortConsentFlow();
        }

		/// <summary>
		/// Texts and buttons are picked before the flag is cleared, so the first dialog still gets
		/// first-error content.
		/// </summary>
		private void ShowConsentErrorResultDialog(ConsentResult result)
		{
            var titleMsg = result.FailedTitleAndMessage(IsFirstError); 
			var dlgButtons = FailedStateCommands();

            SetFirstTimeError();

			_consentContext.ConsentDialog.BuildSuccesResponse(
                titleMsg.Item1, titleMsg.Item2, dlgButtons, CloseDialogAndSetToDone(), false);
		}

		/// <summary>
		/// Returned as the dialog's close action: closes it and enters Done.
		/// </summary>
		private Action<DialogViewModel> CloseDialogAndSetToDone()
		{
			return (dlg) =>
			{
				_consentContext.ConsentDialog.Close();
				_consentContext.ChangeState(_consentContext.Done);
			};
		}

		private List<DialogButtonViewModel> FailedStateCommands()
        {
			var dlgButtons = new List<DialogButtonViewModel>();

			if (IsFirstError)
			{
				dlgButtons = new List<DialogButtonViewModel>()
				{
					DialogViewModelInitArguments.CreateDefaultButton(new StringsIds("ConsentPopupButtonCancel"), CancelCommand),
					DialogViewModelInitArguments.CreateDefaultButton(new StringsIds("ConsentPopupButtonRetry"), RetryCommand, false),
				};
			}
			else
			{
                dlgButtons = new List<DialogButtonViewModel>()
                {
	                DialogViewModelInitArguments.CreateDefaultButton(new StringsIds("ConsentPopupButtonOK"), CancelCommand),
                };
			}

            return dlgButtons;
		}
		#endregion

		#region IConsentState
		public override void Enter()
		{
			ShowConsentErrorResultDialog(_consentContext.ConsentResult);
        }
		#endregion
	}
}
