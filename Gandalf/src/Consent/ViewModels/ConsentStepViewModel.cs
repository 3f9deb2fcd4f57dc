/*
 * Shows one consent step at a time: a title and HTML body that are updated in place whenever the
 * flow's consent raises Change. Decline and Accept buttons sit in the footer around a paginator.
 * Accept submits Accepted for the current step. Decline submits Denied directly for optional
 * steps, and for required ones only after a Yes in a confirmation dialog. When the consent reaches
 * the Done state the flow is cancelled, which closes the launcher page.
 */
using System;
using Gandalf.ViewModels;
using Gandalf.ViewModels.Common.Pages;
using Gandalf.Classes;
using System.Collections.Generic;
using MvvmCross.Core.ViewModels;
using Model;
using Gandalf.ViewModels.Common;
using System.Threading.Tasks;
using Gandalf.Consent.States;
using Gandalf.NavigationFlow;
using Gandalf.ROS.Common;
using Plugin.DeviceInfo;
using Newtonsoft.Json.Linq;

namespace Gandalf.Consent.ViewModels
{
    [NavigationFlow(true)]
    public class ConsentStepViewModel : BaseConsentViewModel
	{
		private HtmlMessagePageElementViewModel _htmlMessage;
		private MessagePageElementViewModel _htmlTitle;

		protected IMvxCommand DeclineStepCommand { get; private set; }

		protected IMvxCommand AcceptStepCommand { get; private set; }

		public ConsentStepViewModel()
        {

        }
        
        protected override void OnInitComplete()
        {
            base.OnInitComplete();

            // Both commands must exist before CreateFooter runs, because the footer factory is
            // handed these properties when it creates the buttons.
            DeclineStepCommand = new MvxCommand(DeclineStep, CanDeclineStep);
			AcceptStepCommand = new MvxCommand(AcceptStep, CanAcceptStep);

			// Turns back on the header that the base class created hidden.
			Header.ShowView = true;
			Header.ShowProgressBar = false;
			Footer = CreateFooter(StateData.Consent.Iterator.TotalSteps);
			WizardStatusViewModel = Header;
			// Both elements are created once with empty text. Consent_Change rewrites their text,
			// so the array from CreateItems keeps showing the current step.
			_htmlMessage = HtmlMessagePageElementViewModel.CreateDefaultWithText(this, new StringsIds());
			_htmlTitle = MessagePageElementViewModel.CreateDefaultWithText(new StringsIds());

            StateData.Consent.Change += Consent_Change;
            // Called once directly so the first step is shown without waiting for a Change event.
            Consent_Change(this, StateData.Consent.ConsentState);
        }

        private void Consent_Change(object sender, Model.IConsentState state) {
			// With both flags true, CanAcceptStep and CanDeclineStep return true after every step
			// change until these flags are changed elsewhere.
			IsScrollNecesarry = true;
			IsScrollAtBottom = true;

			// This is an exact type match, so a subclass of Done is not treated as finished.
			// Returning here avoids reading CurrentStep once the flow is over.
			if (state.GetType() == typeof(Done)) {
				CancelFlow();
				return;
			}

			(Header as ConsentHeaderWizardViewModel).SetState(StateData.Consent.PreviousStep);
			(Header as ConsentHeaderWizardViewModel).SetState(StateData.Consent.CurrentStep);

            // CreateFooter first added the paginator at index 0, and each change calls
            // AddPaginator again with the current step's index.
            Footer.AddPaginator(StateData.Consent.Iterator.TotalSteps, StateData.Consent.CurrentStep.StepIndex);

			_htmlMessage.Message.Text = new StringsIds(UITestIDs.ConsentHtmlMessage, StateData.Consent.CurrentStep.ContentHtml);
			_htmlTitle.Message.Text = new StringsIds(UITestIDs.ConsentHtmlTitle, StateData.Consent.CurrentStep.Title);
        }

        protected override Task<PageElementViewModel[]> CreateItems()
        {
			return Task.FromResult(new PageElementViewModel[]
			{
                new DividerPageElementViewModel {Height = 10f, IndentationLevel = -1f, BackgroundColor = RosStylingHelper.MessageBackgroundColor},
				_htmlTitle,
				new DividerPageElementViewModel {Height = 20f, IndentationLevel = -1f, BackgroundColor = RosStylingHelper.MessageBackgroundColor},
				_htmlMessage,
           });
        }

        private FooterViewModel CreateFooter(int steps) {
			var footer = Gandalf.ViewModels.Common.Factories.FooterViewModelFactory.CreateFooter(ColorStyles.Light);
			footer.AddButton(ConsentButtonViewModelFactory.Create(ConsentStepState.Denied, DeclineStepCommand));
			footer.AddPaginator(steps, 0);
			footer.AddButton(ConsentButtonViewModelFactory.Create(ConsentStepState.Accepted, AcceptStepCommand));
			return footer;
		}

		/// <summary>
		/// The consent presumably advances and raises Change, which refreshes this page through
		/// Consent_Change.
		/// </summary>
		private void AcceptStep() { 
			StateData.Consent.SubmitStatusForCurrentStep(ConsentStepState.Accepted);
		}

		private bool CanAcceptStep() { 
			return !IsScrollNecesarry || IsScrollAtBottom;
		}

		private void DeclineStep() {
			// Only required steps ask for confirmation, and optional steps are denied right away.
			if (StateData.Consent.CurrentStep.IsRequired) {
				ShowDeclineUserDialog();
			} else {
				StateData.Consent.SubmitStatusForCurrentStep(ConsentStepState.Denied);
			}
		}

		private bool CanDeclineStep() { 
			return !IsScrollNecesarry || IsScrollAtBottom;
		}

		private void ShowDeclineUserDialog() {
			// Starts true, so closing the dialog with No, or without Yes having run, keeps the
			// step unanswered.
			bool stay = true;

			IMvxCommand cmdNo = new MvxCommand(() => {
				stay = true;
			});
			IMvxCommand cmdYes = new MvxCommand(() => {
				stay = false;
			});

			// Denied is submitted from the completion handler only when Yes has set stay to false.
			// Both buttons close the dialog.
			Action<DialogViewModel> deactivated = (dlg) => {
				if (stay) return;

				StateData.Consent.SubmitStatusForCurrentStep(ConsentStepState.Denied);
			};

			List<DialogButtonViewModel> buttons = new List<DialogButtonViewModel>();
			buttons.Add(DialogViewModelInitArguments.CreateDefaultButton(new StringsIds("ConsentPopupButtonNo"), cmdNo, isCloseButton: true));
			buttons.Add(DialogViewModelInitArguments.CreateDefaultButton(new StringsIds("ConsentPopupButtonYes"), cmdYes, isCloseButton: true));

			DialogViewModel.ShowDialog(new StringsIds("ConsentPopupTitleAgreeToDecline"), ShowDeclineMessage(), buttons, completionHandler: deactivated, uitestid: UITestIDs.DialogBoxConsentDecline);
		}
		
		/// <summary>
		/// Always returns the same decline message key, whatever the consent's origin.
		/// </summary>
		private StringsIds ShowDeclineMessage() {
			var origin = StateData.Consent.ConsentInfo.Origin;
			return new StringsIds("ConsentPopupBodyAgreeToDecline");
		}
    }
}
