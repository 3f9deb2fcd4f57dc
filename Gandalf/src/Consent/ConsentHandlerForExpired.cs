/*
 * Runs the consent flow for an expired or renewal state: a yes/no dialog, then the consent pages,
 * then a wait until an upload or an abort releases it. HandleConsentNeededAsync stores the manager
 * and waits on consentDialogResponseSignal until a dialog command sets it. On yes, it loads the
 * latest consent into the manager's context and navigates to the launch page. Later calls to
 * UserConsentRegistered or AbortConsentFlow fill the shared ConsentResponse and can set
 * consentCloudHasResponseSignal, and the waiting flow returns that response's result.
 * HandleConsentNeededAsync must run before SetConsentResult needs a fallback response, because the
 * fallback is built from the manager it stores.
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
    /// <summary>
    /// Like the renew handler, but a yes answer maps to ConsentRenewedAndRegistered. The state is
    /// also kept in _state.
    /// </summary>
    public class ConsentHandlerForExpired : IConsentHandler
    {

        #region Private fields

        private static readonly ILogger logger = LogProvider.LogManager.GetLogger<ConsentHandlerForExpired>();
        const string DebugPrefix = "#### ConsentHandlerForExpired: ";
        /// <summary>
        /// Shared by every path; after a wait it holds the result the caller gets back.
        /// </summary>
        private ConsentResponse ConsentResponse { get; set; }

        /// <summary>
        /// Shared by both catch blocks, so a WebException followed by another exception also counts
        /// as a second failure.
        /// </summary>
        private bool HasRetriedErrorOnce;

        private IConsentManager _consentManager;
        private ConsentDialogViewModel _dialog;
        private ConsentState _state;

        #endregion

        #region Constructor

        public ConsentHandlerForExpired()
        {
            _dialog = new ConsentDialogViewModel();
        }

        #endregion

        #region Thread signals

        /// <summary>
        /// Set by a successful upload, by any failure after the first, or by AbortConsentFlow.
        /// Being auto-reset, one Set releases one wait.
        /// </summary>
        AutoResetEvent consentCloudHasResponseSignal = new AutoResetEvent(false);
        /// <summary>
        /// Set by either dialog command, which releases ShowConsentUserDialog.
        /// </summary>
        AutoResetEvent consentDialogResponseSignal = new AutoResetEvent(false);

        #endregion

        #region IConsentHandler implementation

        public async Task<ConsentResult> HandleConsentNeededAsync(IConsentManager mgr, ConsentState state)
        {
            // Stored before the dialog, because cancelling relies on SetConsentResult building a
            // response from this manager's context.
            _consentManager = mgr;
            _state = state;

            var dialogResult = await ShowConsentUserDialog(state);

            _consentManager = mgr;

            try
            {
                if (!dialogResult) //User cancel in dialog
                {
                    SetConsentResult(ConsentResult.Aborted);
                    // On this handler, only the cancel path updates the notification count.
                    mgr.UpdateNotificationsCount(ConsentResponse.ConsentResult);
                    return ConsentResponse.ConsentResult;
                }

                var consent = await mgr.GetLatestConsentAsync();

                // Replaces the manager's context with the latest consent, so AbortConsentFlow
                // builds its response from this context.
                mgr.ConsentContextInstance = new ConsentContext(consent);

                NavigationHelper.ShowViewModel<ConsentLaunchViewModel>(new ConsentPageViewModelInitArguments() { State = state });

                // Waits off the caller's thread until the cloud answer, a second failure, or an
                // abort sets the signal.
                await Task.Run(() => {
                    consentCloudHasResponseSignal.WaitOne();
                });
                // Holds whatever result the releasing call left: the mapped answer, a failure
                // result, or Aborted.
                return ConsentResponse.ConsentResult;
            }
            catch (Exception e)
            {
                // Confirming the error dialog goes through the manager's abort, which is expected
                // to reach AbortConsentFlow.
                Action<DialogViewModel> UserOKCallback = (dlg) => { mgr.AbortConsentFlow(); };
				DialogViewModel.ShowDialog(
					new StringsIds("ConsentPopupErrorTitle"),
					new StringsIds("MyCyvezoCyveZoAssistEndedWithErrorText"),
					float.NaN, DialogPlacement.NotSet, null, false,
					UserOKCallback, true, null,
					GNOrientation.Horizontal, UITestIDs.DialogBoxConsentMissing);

				logger.Error(e, "Failed to handle existing consent.");
                return ConsentResult.Aborted;
            }
        }

        public async Task<ConsentResult> UserConsentRegistered(IConsentManager mgr, ConsentResponse response)
        {
            // Assigned before the upload, so a successful upload returns this mapped value.
            response.ConsentResult = CreateConsentResultForExisting(response);
            ConsentResponse = response;
			try
            {
				await mgr.GiveConsentAsync(ConsentResponse);
				consentCloudHasResponseSignal.Set();
            }
            catch (WebException we)
            {
                // Overwrites the mapped answer, so the released flow reports the failure rather
                // than the user's choice.
                SetConsentResult(ConsentResult.ConnectionFailure);
                logger.Error(we, "Failed to handle missing consent (WebException).");
                // One failure is tolerated to allow a retry from the pages. The flag is never
                // reset, so each later failure ends the wait.
                if (HasRetriedErrorOnce)
                    consentCloudHasResponseSignal.Set();

                HasRetriedErrorOnce = true;
                return ConsentResponse.ConsentResult;
            }
            catch (Exception e)
            {
                // Any other exception gets the separate ConnectionFailureUnknown result but
                // follows the same one-retry rule.
                SetConsentResult(ConsentResult.ConnectionFailureUnknown);
                logger.Error(e, "Failed to handle missing consent (Exception).");
                if (HasRetriedErrorOnce)
                    consentCloudHasResponseSignal.Set();

                HasRetriedErrorOnce = true;
                return ConsentResponse.ConsentResult;
				}

			return ConsentResponse.ConsentResult;
        }
        #endregion

        #region Helper methods

        /// <summary>
        /// Maps a yes answer to ConsentRenewedAndRegistered and a no answer to
        /// RegisteredConsentRenewalDeclined.
        /// </summary>
        ConsentResult CreateConsentResultForExisting(ConsentResponse response)
        {
            var result = ConsentResult.Aborted;

            // Because the branches cover both flag values, the Aborted default never survives.
            if (response.IsServicesGivenByUser)
				result = ConsentResult.ConsentRenewedAndRegistered;
			else if (!response.IsServicesGivenByUser)
                result = ConsentResult.RegisteredConsentRenewalDeclined;

            return result;
        }

        public void AbortConsentFlow(IConsentManager mgr)
        {
            // A fresh response replaces any earlier one, so a failure result left by a previous
            // upload is discarded.
            ConsentResponse = new ConsentResponse(mgr.ConsentContextInstance);
            SetConsentResult(ConsentResult.Aborted);
			consentCloudHasResponseSignal.Set();
        }

		void SetConsentResult(ConsentResult result)
		{
			// Uses _consentManager, which is set only by HandleConsentNeededAsync, so calling this
			// first would throw.
			if (ConsentResponse == null)
				ConsentResponse = CreateConsentResponse();

			if (ConsentResponse != null)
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
            // If we don't block here we risk navigating back while the settings page has been loaded
            consentDialogResponseSignal.Reset();

            // Stays false unless the yes command runs before the signal is set.
            bool proceed = false;

            // Each command writes proceed before it sets the signal, so the waiting task reads the
            // final choice.
            var yesCommand = new MvxCommand(() => {
                proceed = true;
                consentDialogResponseSignal.Set();
            });

            var noCommand = new MvxCommand(() =>
            {
                proceed = false;
                consentDialogResponseSignal.Set();
            });

            // "No thanks" comes first and the state-specific continue button second.
            var buttons = new List<DialogButtonViewModel> {
                DialogViewModelInitArguments.CreateDefaultButton(new StringsIds("ConsentPopupButtonNoThanks"), noCommand, true),
                DialogViewModelInitArguments.CreateDefaultButton(ShowContinueButtonText(state), yesCommand, true)
            };

			DialogViewModel.ShowDialog(new StringsIds("ConsentPopupTitleExpiredOrRenewal"), ShowInfoMessage(state), buttons, UITestIDs.DialogBoxConsentMissing);

			// Waits on a pool thread so the caller's thread stays free while the dialog is open.
			await Task.Run(() => {
                consentDialogResponseSignal.WaitOne();
            });

            return proceed;
        }

        /// <summary>
        /// Updated gives the Body2 text, Renewed gives the Body text, and any other state gives an
        /// empty StringsIds.
        /// </summary>
        StringsIds ShowInfoMessage(ConsentState state)
        {
            if (state == ConsentState.Updated)
                return new StringsIds("ConsentPopupTitleExpiredOrRenewalBody2");
            if (state == ConsentState.Renewed)
                return new StringsIds("ConsentPopupTitleExpiredOrRenewalBody");

            return new StringsIds();
        }

        /// <summary>
        /// Same state mapping as the body text: Updated and Renewed get their own button text, and
        /// other states get an empty StringsIds.
        /// </summary>
        StringsIds ShowContinueButtonText(ConsentState state)
        {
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
