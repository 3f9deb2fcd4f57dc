/*
 * Runs the consent flow for a withdrawn or unregistered user without a preliminary dialog. It
 * loads the latest consent into the manager's context, opens the consent page and waits on an
 * AutoResetEvent. The wait ends when UserConsentRegistered or AbortConsentFlow signals it. A count
 * of aborts is kept in a user setting; it is read when an instance is built and raised on every
 * abort. The ConsentResponse property carries the outcome to the waiting call, which also passes
 * it to the manager's notification count. Upload failures release the waiter only from the second
 * failure on.
 */
using System;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Common;
using Common.Logging;
using Gandalf.Consent.States;
using Gandalf.Classes;
using Gandalf.Consent.ViewModels;
using Gandalf.ViewModels;
using Gandalf.ViewModels.Common;
using Model;
using Model.Consent;
using ConsentState = Model.Consent.ConsentState;
using Persistence;

namespace Gandalf.Consent
{
    public class ConsentHandlerForWithdrawnNoRegistration : IConsentHandler
    {
        #region Private Data

        static readonly ILogger logger = LogProvider.LogManager.GetLogger<ConsentHandlerForWithdrawnNoRegistration>();
        const string DebugPrefix = "#### ConsentHandlerForWithdrawnNoRegistration: ";

        /// <summary>
        /// Starts from the persisted setting, clamped at zero, and grows by one on each abort.
        /// </summary>
        int currentConsentAbortCount;
        ConsentResponse ConsentResponse { get; set; }
        /// <summary>
        /// Once set it stays true for the life of the instance, so after one failure every later
        /// failure releases the waiter at once.
        /// </summary>
        bool HasRetriedErrorOnce;

        AutoResetEvent consentCloudHasResponseSignal = new AutoResetEvent(false);

        static IPersistenceManager PersistenceManager { get; }
        /// <summary>
        /// Blocks synchronously on the singleton task once, before the first use of this type,
        /// because the instance constructor needs the manager.
        /// </summary>
        static ConsentHandlerForWithdrawnNoRegistration()
        {
            var task = Singleton.Get<IPersistenceManager>();
            task.Wait();
            PersistenceManager = task.Result;
        }
        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="T:Gandalf.Consent.ConsentHandlerForWithdrawnNoRegistration"/> class.
        /// </summary>
        public ConsentHandlerForWithdrawnNoRegistration()
        {
            var result = PersistenceManager.GetUserSettingAsInt("settings.consent.numberofdeclines");
            // A negative stored value, for example -1, is clamped to 0.
            currentConsentAbortCount = Math.Max(result, 0);
        }

        #endregion

        #region Helper methods

        void IncrementConsentAbortCount()
        {
            currentConsentAbortCount++;
            // Writes the new total back at once under the same key the constructor reads; for
            // example, a stored 2 becomes 3.
            PersistenceManager.SetUserSetting("settings.consent.numberofdeclines", currentConsentAbortCount);
        }

        #endregion

        #region Interface implementation

        /// <summary>
        /// Presents the consent view and handles the action. The result is slightly different for this handler, really only supporting Yes/No.
        /// </summary>
        public async Task<ConsentResult> HandleConsentNeededAsync(IConsentManager mgr, ConsentState state)
        {
            // Clears a Set left from an earlier flow, so the wait cannot end early with a stale
            // response.
            consentCloudHasResponseSignal.Reset();

            return await HandleConsentNeededInternalAsync(mgr, state);
           
        }

        async Task<ConsentResult> HandleConsentNeededInternalAsync(IConsentManager mgr, ConsentState state)
        {
            try
            {
                var consentInfo = await mgr.GetLatestConsentAsync();
                mgr.ConsentContextInstance = new ConsentContext(consentInfo);

                NavigationHelper.ShowViewModel<ConsentLaunchViewModel>(new ConsentPageViewModelInitArguments() { State = state });

                await Task.Run(() => {
                    consentCloudHasResponseSignal.WaitOne();
                });
                // Relies on the signalling call having stored ConsentResponse before Set.
                mgr.UpdateNotificationsCount(ConsentResponse.ConsentResult);
                return ConsentResponse.ConsentResult;
            }
            catch (Exception e)
            {
                // The OK button asks the manager to abort the flow; this method itself returns
                // without waiting.
                Action<DialogViewModel> UserOKCallback = (dlg) => { mgr.AbortConsentFlow(); };

				DialogViewModel.ShowDialog(
					new StringsIds("ConsentPopupErrorTitle"),
					new StringsIds("MyCyvezoCyveZoAssistEndedWithErrorText"),
					float.NaN, DialogPlacement.NotSet, null, false,
					UserOKCallback, true, null,
					GNOrientation.Horizontal, UITestIDs.DialogBoxConsentMissing);

				logger.Error(e, "Failed to handle existing consent. Exception");
				// SetConsentResult here changes only an existing response, so when none exists the
				// null-conditional below falls back to Aborted.
				SetConsentResult(ConsentResult.Aborted);
                return ConsentResponse?.ConsentResult ?? ConsentResult.Aborted;
            }
        }

        /// <summary>
        /// Unlike the renew handler, this never creates a response.
        /// </summary>
        void SetConsentResult(ConsentResult result)
        {
            if(ConsentResponse != null)
                ConsentResponse.ConsentResult = result;
        }

        #endregion

        public void AbortConsentFlow(IConsentManager mgr)
        {
            // The response is built, the count raised and the result set before signalling, so the
            // waiter always reads Aborted.
            ConsentResponse = new ConsentResponse(mgr.ConsentContextInstance);
            IncrementConsentAbortCount();
            SetConsentResult(ConsentResult.Aborted);
            consentCloudHasResponseSignal.Set();
        }

        /// <summary>
        /// Handles the response.
        /// </summary>
        /// <param name="response">Response.</param>
        public async Task<ConsentResult> UserConsentRegistered(IConsentManager mgr, ConsentResponse response)
        {
            // Overwrites the incoming result: services given becomes RegisteredConsent, otherwise
            // RequestSkippedWithdrawn.
            response.ConsentResult = CreateConsentResultForMissing(response);
            ConsentResponse = response;
            try
            {
                await mgr.GiveConsentAsync(ConsentResponse);
                consentCloudHasResponseSignal.Set();
            }
            catch (WebException we)
            {
                SetConsentResult(ConsentResult.ConnectionFailure);
                logger.Error( we, "Failed to handle missing consent. WebException");

                // Example: the first failure stores ConnectionFailure and returns it to the page
                // without signalling; a second failure also releases the waiter.
                if(HasRetriedErrorOnce)
                    consentCloudHasResponseSignal.Set();

                HasRetriedErrorOnce = true;
                return ConsentResponse.ConsentResult;
            }
            catch (Exception e)
            {
                SetConsentResult(ConsentResult.ConnectionFailureUnknown);
                logger.Error( e, "Failed to handle missing consent. Exception");

                // Same retry rule, with ConnectionFailureUnknown as the stored result.
                if(HasRetriedErrorOnce)
                    consentCloudHasResponseSignal.Set();

                HasRetriedErrorOnce = true;
                return ConsentResponse.ConsentResult;
            }

            return ConsentResponse.ConsentResult;
        }

        ConsentResult CreateConsentResultForMissing(ConsentResponse response)
        {
            var result = ConsentResult.Aborted;

            // The two branches cover true and false, so Aborted is never the result here.
            if (response.IsServicesGivenByUser)
				result = ConsentResult.RegisteredConsent;
            else if (!response.IsServicesGivenByUser)
                result = ConsentResult.RequestSkippedWithdrawn;
            
            return result;
        }
    }
}
