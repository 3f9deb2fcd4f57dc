/*
 * Runs the consent flow for the missing-consent and no-consent states. HandleConsentNeededAsync
 * loads the latest consent info into the manager's context and opens the launch view model. It
 * then blocks on a background thread until UserConsentRegistered or AbortConsentFlow stores an
 * outcome in ConsentResponse and sets the shared signal. The waiting call passes that outcome to
 * the manager's badge count and returns it. The decline count and a grace-handler index are read
 * from user settings when the handler is built, and written back each time they are incremented.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Net;

using Gandalf.Consent.ViewModels;

using Common;
using Common.Logging;

using Persistence;

using Gandalf.ViewModels;
using Gandalf.Classes;

namespace Gandalf.Consent
{
	public class ConsentHandlerForMissingConsent : Model.Consent.IConsentHandler
	{
        private static readonly ILogger logger = LogProvider.LogManager.GetLogger<ConsentHandlerForMissingConsent>();
        /// <summary>
        /// Null until AbortConsentFlow or UserConsentRegistered assigns it; both assign it before
        /// setting the signal, so the waiting flow can read it once released. While it is null,
        /// SetConsentResult does nothing.
        /// </summary>
        private Model.ConsentResponse ConsentResponse { get; set; }


        private const string CurrentGraceHandlerIndexKey = "Gandalf.Consent.ConsentHandlerForMissingConsent.CurrentGraceHandlerIndexKey";
		
		static IPersistenceManager PersistenceManager { get; }

		/// <summary>
		/// Blocks on the singleton task once per type, before any instance is built, so every
		/// instance shares one persistence manager that is ready for the constructor's reads.
		/// </summary>
		static ConsentHandlerForMissingConsent()
		{
			Task<IPersistenceManager> persistenceManagerTask = Singleton.Get<IPersistenceManager>();
			persistenceManagerTask.Wait();
			PersistenceManager = persistenceManagerTask.Result;
		} 

		public ConsentHandlerForMissingConsent()
		{
			// Initialize grace period handler index from persisted value
			int storedGraceHandlerIndex = PersistenceManager.GetUserSettingAsInt(CurrentGraceHandlerIndexKey);
			// A negative stored index is clamped to 0, so the first grace handler is used.
			currentGraceHandlerIndex = Math.Max(storedGraceHandlerIndex, 0);

			// Initialize nr of consent aborts 
			int storedDeclineCount = PersistenceManager.GetUserSettingAsInt("settings.consent.numberofdeclines");
			// This is the same setting that ConsentManager reads to limit automatic prompts and
			// resets to 0 when consent is accepted.
			currentConsentAbortCount = Math.Max(storedDeclineCount, 0);
		}

		public bool ForceConsentHandling { get; set; }

		/// <summary>
		/// An AutoResetEvent: each Set releases one WaitOne and then resets itself; a Set made with
		/// no waiter stays pending until the next wait.
		/// </summary>
		private AutoResetEvent consentCloudHasResponseSignal = new AutoResetEvent(false);

		int currentGraceHandlerIndex;

		int currentConsentAbortCount;

		private IConsentGracePeriodHandler[] graceHandlers = new IConsentGracePeriodHandler[] { 
			new CountBasedConsentGracePeriodHandler(){ NumberOfChecks= 2},
			new IntervalBasedConsentGracePeriodHandler(){ Interval = TimeSpan.FromDays(14)}
			};

		private IConsentGracePeriodHandler GetCurrentGraceHandler()
		{
			// An index past the end returns null; for example, index 2 with two handlers gives
			// null.
			if (currentGraceHandlerIndex > graceHandlers.Length - 1)
			{
				return null;
			}

			return graceHandlers[currentGraceHandlerIndex];
		}

		private void IncrementCurrentGraceHandler()
		{
			currentGraceHandlerIndex++;
			// Persisted at once so the index survives a restart and is reloaded by the
			// constructor.
			PersistenceManager.SetUserSetting(CurrentGraceHandlerIndexKey, currentGraceHandlerIndex);
		}

		private void IncrementConsentAbortCount()
		{
		    currentConsentAbortCount++;
			// Once this count passes 2, ConsentManager refuses automatic prompts until an accepted
			// consent resets it.
			PersistenceManager.SetUserSetting("settings.consent.numberofdeclines", currentConsentAbortCount);
		}

        /// <summary>
        /// The first cloud failure in UserConsentRegistered leaves the signal unset, so the flow
        /// keeps waiting and the user can submit again. Once this is true it stays true for the
        /// instance's life, so every later failure releases the wait.
        /// </summary>
        private bool HasRetriedErrorOnce = false;

		public async Task<Model.Consent.ConsentResult> HandleConsentNeededAsync(Model.Consent.IConsentManager mgr, Model.Consent.ConsentState state)
		{
			var presentation = ConsentPresentationType.Default;

			var shouldHandleConsent = 1;

		    // Clears a Set left by an earlier flow that nobody consumed; otherwise the wait below
		    // would return at once with a stale response.
		    consentCloudHasResponseSignal.Reset();
			
			if (shouldHandleConsent != 0)
            {
                    return await this.HandleConsentNeededInternalAsync(mgr, state, presentation);
            }

            return Model.Consent.ConsentResult.NotStarted;
		}


		private async Task<Model.Consent.ConsentResult> HandleConsentNeededInternalAsync(Model.Consent.IConsentManager mgr, Model.Consent.ConsentState state, ConsentPresentationType presentation)
		{
			try
			{
				// Default resolves to ViewModel, so the launch view model is shown.
				presentation = ResolvePresentationType (presentation);

				var info = await mgr.GetLatestConsentAsync();
				// The context is built before the UI opens because AbortConsentFlow and the
				// manager's exit handling read ConsentContextInstance.
				mgr.ConsentContextInstance = new Gandalf.Consent.States.ConsentContext(info);

				switch (presentation)
				{
	                    case ConsentPresentationType.Dialog:
							logger.Debug("TODO: Show dialog handling consent");
		                    break;
	                    case ConsentPresentationType.ViewModel:
		                    NavigationHelper.ShowViewModel<ConsentLaunchViewModel>(new ConsentPageViewModelInitArguments { State = state });
		                    break;
						default:
						break;
	            } // switch

				// WaitOne has no timeout and runs on a pool thread, so the caller is not blocked.
				// The flow resumes only when UserConsentRegistered succeeds or fails a second
				// time, or when AbortConsentFlow runs.
				await Task.Run (() => consentCloudHasResponseSignal.WaitOne ()); // Will signal when viewmodel has done its part
				mgr.UpdateNotificationsCount (ConsentResponse.ConsentResult);
				return ConsentResponse.ConsentResult;
			}
			catch (Exception e)
			{                    
				// Closing the error dialog goes through the manager's AbortConsentFlow. That calls
				// back into this handler, counts a decline and raises WillExit.
				Action<DialogViewModel> onClosing = (dlg) =>
				{
					mgr.AbortConsentFlow();
				};

                DialogViewModel.ShowDialog(new StringsIds("ConsentPopupErrorTitle"),
													new StringsIds("MyCyvezoCyveZoAssistEndedWithErrorText"),
													completionHandler: onClosing, androidDismiss: true,
													uitestid: UITestIDs.DialogBoxConsentMissing);
				logger.Error(e, "Failed to handle existing consent.");
				SetConsentResult(Model.Consent.ConsentResult.NotStarted);
				// If no callback has assigned ConsentResponse yet, the setter above does nothing
				// and the fallback returns NotStarted.
				return ConsentResponse?.ConsentResult ?? Model.Consent.ConsentResult.NotStarted;
            }
		}

        private void SetConsentResult(Model.Consent.ConsentResult result)
        {
            if (null != ConsentResponse)
            {
                ConsentResponse.ConsentResult = result;
            }
        }

		public void AbortConsentFlow(Model.Consent.IConsentManager mgr)
		{
		    // A fresh response built from the current context replaces any earlier one. It is
		    // filled in before Set, so the released wait reads NotStarted.
		    ConsentResponse = new Model.ConsentResponse(mgr.ConsentContextInstance);
			IncrementConsentAbortCount();
			SetConsentResult(Model.Consent.ConsentResult.NotStarted);
			consentCloudHasResponseSignal.Set();
		} // AbortConsentFlow

		public async Task<Model.Consent.ConsentResult> UserConsentRegistered(Model.Consent.IConsentManager mgr, Model.ConsentResponse response)
		{
            // IsServicesGivenByUser true gives AcceptImplicitMissing and false gives
            // RemoveImplicitMissing; the manager submits both to the cloud.
            response.ConsentResult = CreateConsentResultForMissing(response);
            ConsentResponse = response;
            try
            {
                await mgr.GiveConsentAsync(ConsentResponse);
                // The signal is set only after a successful submission, so the waiting flow
                // returns the accepted or removed result.
                consentCloudHasResponseSignal.Set();
			}
            catch (System.Net.WebException e)
            {
                SetConsentResult(Model.Consent.ConsentResult.CloudWebException);
                logger.Error(e, "Failed to handle missing consent. WebException");
                // Example: the first WebException returns CloudWebException to the caller while
                // the flow keeps waiting; a second failure also sets the signal, so the flow ends
                // with that error result.
                if (HasRetriedErrorOnce) consentCloudHasResponseSignal.Set();
                HasRetriedErrorOnce = true;
                return ConsentResponse.ConsentResult;
            }
            catch (Exception e)
            {
                SetConsentResult(Model.Consent.ConsentResult.CloudException);
				logger.Error(e, "Failed to handle missing consent. Exception");
                if (HasRetriedErrorOnce) consentCloudHasResponseSignal.Set();
                HasRetriedErrorOnce = true;
                return ConsentResponse.ConsentResult;
            }

            return ConsentResponse.ConsentResult;

		} // UserConsentRegistered

        private ConsentPresentationType ResolvePresentationType(ConsentPresentationType requestedType)
        {
            if (requestedType == ConsentPresentationType.Default)
            {
                return ConsentPresentationType.ViewModel;
            }

            return requestedType;
        }

        private Model.Consent.ConsentResult CreateConsentResultForMissing(Model.ConsentResponse response)
        {
            var retVal = Model.Consent.ConsentResult.NotStarted;

            if (response.IsServicesGivenByUser)
            {
                retVal = Model.Consent.ConsentResult.AcceptImplicitMissing;
            }
            else if(!response.IsServicesGivenByUser)
            {
                retVal = Model.Consent.ConsentResult.RemoveImplicitMissing;
            }

            return retVal;
        }
    }
}
