/*
 * Runs a renew or update consent flow in two stages, a yes/no dialog and then the consent page.
 * The async caller waits on each stage by blocking a thread-pool thread on an AutoResetEvent. On
 * yes, HandleConsentNeededAsync loads the latest consent into the manager's context, opens the
 * launch page and waits. The wait ends when UserConsentRegistered or AbortConsentFlow signals
 * consentCloudHasResponseSignal. The ConsentResponse property carries the outcome from the
 * signalling call to the waiting one. A failed upload releases the waiter only from the second
 * failure on, which leaves the page open for one retry.
 */
using System;
using System.Collections.Generic;
using Common.Logging;
using Gandalf.Classes;
using Gandalf.Consent.States;
using Gandalf.Consent.ViewModels;
using Gandalf.ViewModels;
using Gandalf.ViewModels.Common;
using Model;
using Model.Consent;
using ConsentState = Model.Consent.ConsentState;
using MvvmCross.Core.ViewModels;
using System.Net;
using System.Threading;
using System.Threading.Tasks;


namespace Gandalf.Consent
{
    public class ConsentHandlerForRenew : IConsentHandler
    {
        #region Private fields

        private static readonly ILogger logger = LogProvider.LogManager.GetLogger<ConsentHandlerForRenew>();
        /// <summary>
        /// Written by UserConsentRegistered, AbortConsentFlow or SetConsentResult, and read by
        /// HandleConsentNeededAsync once a wait ends.
        /// </summary>
        private ConsentResponse ConsentResponse { get; set; }

        /// <summary>
        /// Once set it is not cleared in this class, so it stays true for later flows on the same
        /// instance.
        /// </summary>
        private bool HasRetriedErrorOnce;

        private IConsentManager _consentManager;
        private ConsentDialogViewModel _dialog;

        #endregion

        #region Constructor

        public ConsentHandlerForRenew()
        {
            _dialog = new ConsentDialogViewModel();
        }

        #endregion

        #region Thread signals

        /// <summary>
        /// Each Set releases one pending WaitOne, and the event then returns to unsignalled.
        /// </summary>
        AutoResetEvent consentCloudHasResponseSignal = new AutoResetEvent(false);
        AutoResetEvent consentDialogResponseSignal = new AutoResetEvent(false);

        #endregion

		#region IConsentHandler implementation

		public async Task<ConsentResult> HandleConsentNeededAsync(IConsentManager mgr, ConsentState state)
        {
            _consentManager = mgr;

            var dialogResult = await ShowConsentUserDialog(state);

            _consentManager = mgr;

            try
            {
                if (!dialogResult) //User cancel in dialog
                {
                    // If no response is stored yet, SetConsentResult builds one from the manager's
                    // current context before marking it Aborted.
                    SetConsentResult(ConsentResult.Aborted);
                    mgr.UpdateNotificationsCount(ConsentResponse.ConsentResult);
                    return ConsentResponse.ConsentResult;
                }

                var consent = await mgr.GetLatestConsentAsync();

                mgr.ConsentContextInstance = new ConsentContext(consent);

                // Clears a Set left over from an earlier flow, so the wait below cannot return at
                // once with a stale result.
                consentCloudHasResponseSignal.Reset();

                NavigationHelper.ShowViewModel<ConsentLaunchViewModel>(new ConsentPageViewModelInitArguments() { State = state });

                // WaitOne blocks a pool thread rather than the calling thread, so the page can
                // still drive UserConsentRegistered or AbortConsentFlow.
                await Task.Run(() => {
                    consentCloudHasResponseSignal.WaitOne();
                });
                return ConsentResponse.ConsentResult;
            }
            catch (Exception e)
            {
                // The dialog's OK button asks the manager to abort the flow, while this method
                // returns Aborted at once without waiting.
                Action<DialogViewModel> UserOKCallback = (dlg) => { mgr.AbortConsentFlow(); };
				DialogViewModel.ShowDialog(
					new StringsIds("ConsentPopupErrorTitle"),
					new StringsIds("MyCyvezoCyveZoAssistEndedWithErrorText"),
					float.NaN, DialogPlacement.NotSet, null, false,
					UserOKCallback, true, null,
					GNOrientation.Horizontal, UITestIDs.DialogBoxConsentMissing);
                logger.Error(e, "Failed to handle existing consent");
                return ConsentResult.Aborted;
            }
        }

        public async Task<ConsentResult> UserConsentRegistered(IConsentManager mgr, ConsentResponse response)
        {
            // Overwrites whatever result the response carried: services given becomes
            // RegisteredConsentRenewal, otherwise RegisteredConsentRenewalDeclined.
            response.ConsentResult = CreateConsentResultForExisting(response);
            ConsentResponse = response;
            try
            {
                await mgr.GiveConsentAsync(ConsentResponse);
                // Releases the wait in HandleConsentNeededAsync, which then returns the stored
                // result.
                consentCloudHasResponseSignal.Set();
            }
            catch (WebException we)
            {
                SetConsentResult(ConsentResult.ConnectionFailure);
                logger.Error(we, "Failed to handle missing consent. WebException");
                // Example: on the first failure the flag is false, so nothing is signalled, the
                // flag becomes true and ConnectionFailure is returned to the page. A second
                // failure signals, and the waiter returns ConnectionFailure.
                if (HasRetriedErrorOnce)
                    consentCloudHasResponseSignal.Set();

                HasRetriedErrorOnce = true;
                return ConsentResponse.ConsentResult;
            }
            catch (Exception e)
            {
                // Same retry rule as the WebException branch, with ConnectionFailureUnknown as the
                // stored result.
                SetConsentResult(ConsentResult.ConnectionFailureUnknown);
                logger.Error(e, "Failed to handle missing consent. Exception");
                if (HasRetriedErrorOnce)
                    consentCloudHasResponseSignal.Set();

                HasRetriedErrorOnce = true;
                return ConsentResponse.ConsentResult;
            }

            return ConsentResponse.ConsentResult;
        }
        #endregion

        #region Helper methods

		ConsentResult CreateConsentResultForExisting(ConsentResponse response)
		{
			var result = ConsentResult.Aborted;

			// The two branches cover true and false, so the result is always one of the two
			// renewal values.
			if (response.IsServicesGivenByUser)
				result = ConsentResult.RegisteredConsentRenewal;
			else if (!response.IsServicesGivenByUser)
				result = ConsentResult.RegisteredConsentRenewalDeclined;

			return result;
		}

        public void AbortConsentFlow(IConsentManager mgr)
        {
            // Replaces any earlier response with a fresh one from the manager's context, so the
            // waiter reads Aborted and not a previous result.
            ConsentResponse = new ConsentResponse(mgr.ConsentContextInstance);
            SetConsentResult(ConsentResult.Aborted);
            consentCloudHasResponseSignal.Set();
        }

        void SetConsentResult(ConsentResult result)
        {
            // Creating the response reads _consentManager, so HandleConsentNeededAsync must have
            // set it before this runs.
            if (ConsentResponse == null)
                ConsentResponse = CreateConsentResponse();
            
            if(ConsentResponse != null)
                ConsentResponse.ConsentResult = result;
        }

        ConsentResponse CreateConsentResponse()
        {
			return new ConsentResponse(_consentManager.ConsentContextInstance);
        }

		#region Dialog handling

        async Task<bool> ShowConsentUserDialog(ConsentState state)
        {
			// Make sure that we're blocking on the OK/NOT OK from user.
			// If we don't block here we risk navigating back while settings page is loaded
			consentDialogResponseSignal.Reset();

			// Captured by both commands; the button pressed before the wait ends decides the
			// returned value.
			bool proceed = false;

			var yesCommand = new MvxCommand(() => {
				proceed = true;
				consentDialogResponseSignal.Set();
			});

			var noCommand = new MvxCommand(() => {
				proceed = false;
				consentDialogResponseSignal.Set();
			});

			// No Thanks is listed first; the continue label depends on the state.
			List<DialogButtonViewModel> buttons = new List<DialogButtonViewModel>
			{
				DialogViewModelInitArguments.CreateDefaultButton(new StringsIds("ConsentPopupButtonNoThanks"), noCommand, true),
				DialogViewModelInitArguments.CreateDefaultButton(ShowContinueButtonText(state), yesCommand, true)
			};

			Gandalf.ViewModels.DialogViewModel.ShowDialog(
				new StringsIds("ConsentPopupTitleExpiredOrRenewal"),
				ShowInfoMessage(state),
				buttons, UITestIDs.DialogBoxConsentMissing);
			
			// Resumes only after one of the two commands has set the dialog signal.
			await Task.Run(() => {
				consentDialogResponseSignal.WaitOne();
			});

			return proceed;
		}

		StringsIds ShowInfoMessage(ConsentState state)
		{
			// Only Updated and Renewed have their own text; any other state gets a default
			// StringsIds.
			if (state == ConsentState.Updated)
				return new StringsIds("ConsentPopupTitleExpiredOrRenewalBody2");
			if (state == ConsentState.Renewed)
				return new StringsIds("ConsentPopupTitleExpiredOrRenewalBody");

			return new StringsIds();
		}

		StringsIds ShowContinueButtonText(ConsentState state)
		{
			// Same state split as ShowInfoMessage, so body text and button label always match.
			if (state == ConsentState.Updated)
				return new StringsIds("ConsentPopupButtonUpdate");
			if (state == ConsentState.Renewed)
				return new StringsIds("ConsentPopupButtonRenew");

			return new StringsIds();
		}

		#endregion

		#endregion
	}
}
