/*
 * Shows the consent screen for a user's stored agreement, then parks a pool thread on an
 * AutoResetEvent until the view model side calls UserConsentRegistered or AbortConsentFlow.
 * HandleConsentNeededAsync loads the agreement, stores it as the manager's consent context,
 * navigates, and returns whatever ConsentResponse holds once signalled. UserConsentRegistered
 * turns the user's yes or no into an existing-agreement result and sends it through the manager. A
 * cloud failure leaves the wait open once for a retry and releases it on the next failure. Any
 * exception in the request path shows an error dialog whose closing aborts the flow.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Common.Logging;

using Gandalf.Consent.ViewModels;


using CyveZo.App.Diagnostics;
using Gandalf.ViewModels;
using Gandalf.Classes;

namespace Gandalf.Consent
{

	/// <summary>
	/// Shows the consent screen for a stored agreement and sends the answer through the update
	/// path.
	/// </summary>
	public class ConsentHandlerForExistingAgreement : Model.Consent.IConsentHandler
    {
        private static readonly ILogger logger = LogProvider.LogManager.GetLogger<ConsentHandlerForExistingAgreement>();
        
        private const string DebugPrefix = "#### ConsentHandlerForExistingAgreement: ";
        
		/// <summary>
		/// Set after the first cloud failure; from then on each failure releases the waiting flow
		/// with the error result.
		/// </summary>
		bool HasRetriedErrorOnce = false;

        private Model.ConsentResponse ConsentResponse { get; set; }
        
        private AutoResetEvent consentCloudHasResponseSignal = new AutoResetEvent(false);

        public async Task<Model.Consent.ConsentResult> HandleConsentNeededAsync(Model.Consent.IConsentManager mgr, Model.Consent.ConsentState state)
        {
            try
            {
                // The reset comes first inside the try block, so an earlier signal cannot end this
                // wait early.
                this.consentCloudHasResponseSignal.Reset();
                var existingAgreement = await mgr.GetUserConsentAsync();

                // AbortConsentFlow builds its response from this context, and the manager
                // subscribes to its WillExit after this method returns.
                mgr.ConsentContextInstance = new Gandalf.Consent.States.ConsentContext(existingAgreement);
                
                NavigationHelper.ShowViewModel<ConsentLaunchViewModel>(new ConsentPageViewModelInitArguments { State = state });

                // WaitOne blocks, so it runs on a pool thread and the caller's thread stays free
                // while the user answers.
                Task mainTask = Task.Run(() => consentCloudHasResponseSignal.WaitOne());
                await mainTask; // Will signal when viewmodel has done its part                
                // Reached only after the signal; UserConsentRegistered and AbortConsentFlow both
                // set ConsentResponse.
                return ConsentResponse.ConsentResult;
            }
            catch (Exception e)
            {
                // The manager's AbortConsentFlow calls back into this handler's AbortConsentFlow
                // and then raises WillExit.
                Action<DialogViewModel> onClosing = (dlg) =>
                {
					mgr.AbortConsentFlow();
                };

				logger.Error(e, "Failed to handle existing consent");

				DialogViewModel.ShowDialog(new StringsIds("ConsentPopupErrorTitle"),
													new StringsIds("MyCyvezoCyveZoAssistEndedWithErrorText"),
													completionHandler: onClosing, androidDismiss: true,
													uitestid: UITestIDs.DialogBoxConsentMissing);

                // Returned at once, without waiting for the dialog to close.
                return Model.Consent.ConsentResult.NotStarted;
            }
        }

		// UserConsentRegistered()
		public async Task<Model.Consent.ConsentResult> UserConsentRegistered(Model.Consent.IConsentManager mgr, Model.ConsentResponse response)
		{
            // Existing-agreement results send the answer through UpdateConsent rather than
            // SubmitConsent.
            response.ConsentResult = CreateConsentResultForExisting(response);
            ConsentResponse = response;
            
            try
            {
                await mgr.GiveConsentAsync(ConsentResponse);
                // Only a successful send releases the wait here.
                consentCloudHasResponseSignal.Set();
            }
            catch (System.Net.WebException e)
            {
                SetConsentResult(Model.Consent.ConsentResult.CloudWebException);
                logger.Error(e, "Failed to handle missing consent (WebException).");
                // On the first failure the signal stays unset, so HandleConsentNeededAsync keeps
                // waiting and the user can answer again; a later failure releases it with
                // CloudWebException.
                if (HasRetriedErrorOnce) consentCloudHasResponseSignal.Set();
                HasRetriedErrorOnce = true;
                return ConsentResponse.ConsentResult;
            }
            catch (Exception e)
            {
				SetConsentResult(Model.Consent.ConsentResult.CloudException);
				logger.Error(e, "Failed to handle missing consent (Exception).");
                // The flag is shared with the WebException branch, so a failure of either kind
                // counts as the one retry.
                if (HasRetriedErrorOnce) consentCloudHasResponseSignal.Set();
                HasRetriedErrorOnce = true;
                return ConsentResponse.ConsentResult;
            }

            return ConsentResponse.ConsentResult;

		} // UserConsentRegistered()


		/// <summary>
		/// Does nothing while ConsentResponse is null.
		/// </summary>
		private void SetConsentResult(Model.Consent.ConsentResult result)
        {
            if (null != ConsentResponse)
            {
                ConsentResponse.ConsentResult = result;
            }
        }

        /// <summary>
        /// True gives AcceptImplicitExisting, which also makes GiveConsentAsync clear the decline
        /// count and ask-again time; false gives RemoveImplicitExisting, which leaves both.
        /// </summary>
        private Model.Consent.ConsentResult CreateConsentResultForExisting(Model.ConsentResponse response)
        {
            var retVal = Model.Consent.ConsentResult.NotStarted;

            if (response.IsServicesGivenByUser)
            {
                retVal = Model.Consent.ConsentResult.AcceptImplicitExisting;
            }
            else if(!response.IsServicesGivenByUser)
            {
                retVal = Model.Consent.ConsentResult.RemoveImplicitExisting;
            }
            return retVal;
        }


		/// <summary>
		/// Ends with Break, which GiveConsentAsync ignores. Unlike the missing-consent handler,
		/// this does not count a decline.
		/// </summary>
		public void AbortConsentFlow(Model.Consent.IConsentManager mgr)
		{
		    // A fresh response is built here so HandleConsentNeededAsync reads a non-null
		    // ConsentResponse after the signal.
		    ConsentResponse = new Model.ConsentResponse(mgr.ConsentContextInstance);
			SetConsentResult(Model.Consent.ConsentResult.Break);
			consentCloudHasResponseSignal.Set();
		} 


	}
}
