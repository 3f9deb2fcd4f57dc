/*
 * Coordinates consent requests. Each consent state maps to a handler, requests are serialised, and
 * consent data comes from the cloud or, in demo mode, from local factory data. A user-initiated
 * request goes straight to HandleRequestConsentAsync. An automatic request first passes the prompt
 * rules, then is marked scheduled, starts the startup manager, and waits until
 * BeginScheduledConsentRequest signals. HandleRequestConsentAsync awaits the state's handler under
 * a lock, then subscribes to the context's WillExit so that RaiseWillExit clears the in-progress
 * flags and forwards the event. Handlers call back through GetLatestConsentAsync,
 * PersistUserConsent, AbortConsentFlow and UpdateNotificationsCount, while user settings hold the
 * decline count, the last request time and the latest user consent.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Generic;

using Persistence;



using Common;
using Common.Logging;
using Gandalf.Consent.States;
using Gandalf.ViewModels;
using Gandalf.Consent.ViewModels;
using Gandalf.Consent.Proxy;
using Gandalf.Managers;
using MvvmCross.Platform;
using Gandalf.Classes;

namespace Gandalf.Consent
{
    public class ConsentManager : Model.Consent.IConsentManager
    {
        private static readonly ILogger logger = LogProvider.LogManager.GetLogger<ConsentManager>();
        /// <summary>
        /// True from scheduling an automatic request until RaiseWillExit; while it is true, further
        /// automatic requests are refused.
        /// </summary>
        private bool _isConsentScheduled = false;
        private Model.IHearingModel hearingModel;
        private IPersistenceManager persistenceManager;
        /// <summary>
        /// Several states can map to one handler instance, so that handler's response and counters
        /// are shared across those states.
        /// </summary>
        private readonly Dictionary<Model.Consent.ConsentState, Model.Consent.IConsentHandler> consentHandlers =
            new Dictionary<Model.Consent.ConsentState, Model.Consent.IConsentHandler>();
        /// <summary>
        /// Serialises handler flows so that only one HandleConsentNeededAsync runs at a time.
        /// </summary>
        private readonly AsyncLock requestConsentLock = new AsyncLock();
        private AutoResetEvent _uiDidExitSignal = new AutoResetEvent (false);
        /// <summary>
        /// Set by BeginScheduledConsentRequest; one Set releases one waiting scheduled request, and
        /// a Set made with no waiter releases the next scheduled request at once.
        /// </summary>
        private AutoResetEvent _scheduledConsentRequestSignal = new AutoResetEvent(false);
        /// <summary>
        /// The handler of the most recent request; PersistUserConsent and AbortConsentFlow route to
        /// it.
        /// </summary>
        private Model.Consent.IConsentHandler handler;
        private const string CurrentUtcStartTimeKey = "Gandalf.Consent.ConsentRule.CurrentUtcStartTimeKey";
        /// <summary>
        /// True from the start of HandleRequestConsentAsync until RaiseWillExit; while it is true,
        /// every new request gets AnotherRequestInProgress.
        /// </summary>
        private bool _isConsentWaitingForUserInput = false;
        private bool _lastRequestInitiatedByUser = false;

        public ConsentManager(Model.IHearingModel model, IPersistenceManager persistenceManager)
        {
            hearingModel = model;
            this.persistenceManager = persistenceManager;
            // Register the handlers for the respective states
            RegisterConsentHandlerForStates(new ConsentHandlerForRenew(), new[] { Model.Consent.ConsentState.RenewalNeeded });
            RegisterConsentHandlerForStates(new ConsentHandlerForExpired(), new[] { Model.Consent.ConsentState.Expired });
            RegisterConsentHandlerForStates(new ConsentHandlerForExistingAgreement(), new[] { Model.Consent.ConsentState.ExistingAgreement });
            // MissingConsent and NoConsent share this single instance and therefore its stored
            // response and counters.
            RegisterConsentHandlerForStates(new ConsentHandlerForMissingConsent(), new[] {
                Model.Consent.ConsentState.MissingConsent,
                Model.Consent.ConsentState.NoConsent });
            RegisterConsentHandlerForStates(new ConsentHandlerForNoAction(), new[] {
                Model.Consent.ConsentState.OptedOut,
                Model.Consent.ConsentState.Uninformed });
            RegisterConsentHandlerForStates(new ConsentHandlerForWithdrawnNoRegistration(), new[] { Model.Consent.ConsentState.WithdrawnNoRegistration });

        }

        public Model.Consent.IConsentHandler GetConsentHandlerForstate(Model.Consent.ConsentState state)
        {
            Model.Consent.IConsentHandler retVal = null;

            // An unregistered state gives null, which HandleRequestConsentAsync treats as an
            // immediate exit.
            if (consentHandlers.TryGetValue(state, out retVal) == false)
            {
                return null;
            }

            return retVal;
        }

        public void RegisterConsentHandlerForStates(Model.Consent.IConsentHandler handler, IEnumerable<Model.Consent.ConsentState> states)
        {

            foreach (var state in states)
            {
                // The indexer overwrites, so a later registration for the same state replaces the
                // earlier handler.
                consentHandlers[state] = handler;
            }
        }

        public event EventHandler WillExit;

        public async Task<Model.Consent.ConsentInfo> GetLatestConsentAsync()
        {
            // Demo mode returns local factory data and never contacts the cloud.
            if (hearingModel.DemoMode)
            {
                return await Task.FromResult(ConsentFactory.GetConsentInfo());
            }
            else
            {
                var cloudManager = await Singleton.Get<Cloud.ICloudManager>();
                return await cloudManager.Consent.GetLatestConsentAsync();
            }
        }

        public async Task<Model.Consent.ConsentInfo> GetUserConsentAsync()
        {
            if (hearingModel.DemoMode)
            {
                return await Task.FromResult(ConsentFactory.GetConsentInfo());
            }
            else
            {
                var cloudManager = await Singleton.Get<Cloud.ICloudManager>();
                return await cloudManager.Consent.GetPatientConsentedInfoAsync();
            }
        }

        public async Task<Model.Consent.ConsentInfo> GetUserConsentStatusAsync()
        {
            if (hearingModel.DemoMode)
            {
                return await Task.FromResult(ConsentFactory.GetConsentInfo());
            }
            else
            {
                var cloudManager = await Singleton.Get<Cloud.ICloudManager>();
                return await cloudManager.Consent.GetPatientConsentStatusAsync();
            }
        }

        public async Task GiveConsentAsync(Model.ConsentResponse result)
        {
            var cloudManager = await Singleton.Get<Cloud.ICloudManager>();

            // NotStarted and Break submit nothing. Accept results, and the deliberate
            // withdrawn-no-registration results, reset the prompt limits. Missing-consent results
            // are submitted, and existing-consent results are updated. Any other value throws.
            switch (result.ConsentResult)
            {
                case Model.Consent.ConsentResult.NotStarted:
                case Model.Consent.ConsentResult.Break:
                    return;
                case Model.Consent.ConsentResult.AcceptImplicitMissing:
                case Model.Consent.ConsentResult.AcceptDeliberateMissing:
                    // Remember consent
                    ResetStoredValuesForIsPromptForConsentAllowed();
                    await cloudManager.Consent.SubmitConsent(result);
                    break;
                case Model.Consent.ConsentResult.RemoveImplicitMissing:
                    // Save / forget 
                    await cloudManager.Consent.SubmitConsent(result);
                    break;
                case Model.Consent.ConsentResult.AcceptImplicitExisting:
                    // Remember consent
                    ResetStoredValuesForIsPromptForConsentAllowed();
                    await cloudManager.Consent.UpdateConsent(result);
                    break;
                case Model.Consent.ConsentResult.RemoveImplicitExisting:
                    // Save / forget 
                    await cloudManager.Consent.UpdateConsent(result);
                    break;
                case Model.Consent.ConsentResult.AcceptDeliberateWithdrawnNoRegistration:
                    // Remember consent
                    ResetStoredValuesForIsPromptForConsentAllowed();
                    await cloudManager.Consent.SubmitConsent(result);
                    break;
                case Model.Consent.ConsentResult.RemoveDeliberateWithdrawnNoRegistration:
                    // Remember consent
                    ResetStoredValuesForIsPromptForConsentAllowed();
                    await cloudManager.Consent.UpdateConsent(result);
                    break;
                default:
                    throw new ArgumentOutOfRangeException("result", result, "The provided result is not in the supported range");
            }
        }

        /// <summary>
        /// Setting the last request time to MinValue makes AskAgainDelayExpired true at once, and a
        /// zero decline count passes the limit, so automatic prompts may start again.
        /// </summary>
        private void ResetStoredValuesForIsPromptForConsentAllowed()
        {
            persistenceManager.SetUserSetting("settings.consent.numberofdeclines", 0);
            SetLastConsentRequest(DateTime.MinValue);
        }

        /// <summary>
        /// Read on each access, so it sees increments made by the handler.
        /// </summary>
        private int _numberOfConsentAborts => persistenceManager.GetUserSettingAsInt("settings.consent.numberofdeclines");

        // should consent be prompted for?
        public bool IsPromptForConsentAllowedAsync()
        {
            // If the cloud has been permantly disabled, no reason to continue
            if (Model.HearingInstrumentCheckerJSON.HearingInstrumentCheckerData.CloudDisabled)
            {
                return false;
            }

            // Counts 0, 1 and 2 pass; after a third decline the count is 3 and automatic prompts
            // stop until an accepted consent resets it.
            bool numberOfAbortsCriterionOK = _numberOfConsentAborts <= 2;
            if (!numberOfAbortsCriterionOK)
            {
                return false;
            }

            bool nightCriterionOK = AskAgainDelayExpired();
            if (!nightCriterionOK)
            {
                return false;
            }

            var userSettingValue = persistenceManager.GetUserSettingAsInt("settings.cloud.latestUserConsent");
            // A latest stored result of RemoveImplicitMissing, written by PersistUserConsent,
            // blocks automatic prompts.
            bool latestUserConsentCriterionOK = userSettingValue != (int)Model.Consent.ConsentResult.RemoveImplicitMissing;
            if (!latestUserConsentCriterionOK)
            {
                return false;
            }

            return true;
        }

        public void BeginScheduledConsentRequest()
        {
            _scheduledConsentRequestSignal.Set();
        }

        public async Task<Model.Consent.ConsentResult> RequestConsentAsync(Model.Consent.ConsentState state, bool requestInitiatedByUser= true)
        {
            if (_isConsentWaitingForUserInput) { return Model.Consent.ConsentResult.AnotherRequestInProgress; }

            // A user-initiated request skips the scheduling check and the prompt rules; only a
            // flow already waiting for input blocks it.
            if (requestInitiatedByUser) { return await HandleRequestConsentAsync(state, requestInitiatedByUser); }

            if (this.IsConsentScheduled) { return Model.Consent.ConsentResult.AnotherRequestInProgress; }

            if (! IsPromptForConsentAllowedAsync()) { return Model.Consent.ConsentResult.NotStarted; }

            // The scheduled flag is set before the startup manager runs, so a second automatic
            // request arriving during the wait is refused.
            _isConsentScheduled = true;
            persistenceManager.SetUserSetting("settings.consent.lastknownconsentstate", (int)state);
            Mvx.GetSingleton<IStartupManager>().Start();                                
            // Waits without a timeout on a pool thread until BeginScheduledConsentRequest sets the
            // signal.
            await Task.Run(() => _scheduledConsentRequestSignal.WaitOne());
            if (_isConsentWaitingForUserInput) { return Model.Consent.ConsentResult.AnotherRequestInProgress; } // It is possible to interrupt this consent request by initiating another, user initiated consent request. 
            return await HandleRequestConsentAsync(state, requestInitiatedByUser);
        }


        private async Task<Model.Consent.ConsentResult> HandleRequestConsentAsync(Model.Consent.ConsentState state, bool requestInitiatedByUser)
        {
            var result = Model.Consent.ConsentResult.NotStarted;

            // Both flags are set before the handler lookup, so a concurrent request is refused
            // even while this one waits for the lock.
            this._isConsentWaitingForUserInput = true;
            this._lastRequestInitiatedByUser = requestInitiatedByUser;
            persistenceManager.SetUserSetting("settings.consent.lastknownconsentstate", (int)state);
            logger.Trace("RequestConsentAsync – state: {0}", state);              
            handler = this.GetConsentHandlerForstate(state);
            if (handler == null)
            {
                // Not supposed to happen, but still
                RaiseWillExit();
                // RaiseWillExit has already cleared the flags set above; without that, every later
                // request would get AnotherRequestInProgress.
                return result;
            }

            using (var releaser = await requestConsentLock.LockAsync())
            {
                // This time drives the one-day delay in AskAgainDelayExpired, so even a request
                // the user then aborts delays the next automatic prompt.
                SetLastConsentRequest(DateTime.UtcNow);
                // Awaits the whole handler flow, including the wait for the user's response.
                result = await handler.HandleConsentNeededAsync(this, state);

                if (ConsentContextInstance == null)
                {
                    // Not supposed to happen, but still
                    RaiseWillExit();
                }
                else
                {
                    // The subscription is made after the handler returns, and RaiseWillExit
                    // removes it.
                    ConsentContextInstance.WillExit += ConsentContextInstance_WillExit;    
                }

                return result;
            }
        }



        private void ConsentContextInstance_WillExit(object sender, EventArgs e)
        {
            RaiseWillExit();
        }

        private void RaiseWillExit()
        {
            // Clearing both flags lets the next request through; the subscription is removed
            // before the event is raised.
            _isConsentScheduled = false;
            this._isConsentWaitingForUserInput = false;  

            if (ConsentContextInstance != null)
            {
                ConsentContextInstance.WillExit -= ConsentContextInstance_WillExit;
            }

            _uiDidExitSignal.Set();

            if (WillExit != null)
            {
                WillExit(this, new EventArgs());
            }
            
        }

        public Model.IConsentContext ConsentContextInstance { get; set; }
        public bool IsConsentScheduled
        {
            get { return _isConsentScheduled; }
            private set { _isConsentScheduled = value; }
        }
            

        public async Task<Model.Consent.ConsentResult> PersistUserConsent(Model.ConsentResponse context)
        {
            // Stored before the handler runs, so IsPromptForConsentAllowedAsync sees the user's
            // latest choice even if the cloud submission fails.
            persistenceManager.SetUserSetting("settings.cloud.latestUserConsent", (int)context.ConsentResult);
            return await handler.UserConsentRegistered(this, context);
        }

        public void AbortConsentFlow()
        {
            // A null handler means no request has been handled yet, so there is no flow to abort.
            if (handler == null)
                return;
            
            // The handler counts a decline and releases its waiting flow before RaiseWillExit
            // clears this manager's flags.
            handler.AbortConsentFlow(this);
            RaiseWillExit();
        }

        public void UpdateNotificationsCount(Model.Consent.ConsentResult result)
        {
            var badgeManager = Mvx.GetSingleton<IBadgeManager>();

            string badgeId = "ConsentCountKey";
            // Example: an automatic request that ends with NotStarted sets the badge to 1; a
            // user-initiated request, or any other result, sets it to 0.
            if (result == Model.Consent.ConsentResult.NotStarted && !_lastRequestInitiatedByUser)
            {
                badgeManager.SetCount(1, badgeId);
            }
            else
            {
                badgeManager.SetCount(0, badgeId);
            }
            badgeManager.Save();
        } 

        private bool AskAgainDelayExpired()
        {
            const int AskAgainDays = 1;
            var askAgainDelay = TimeSpan.FromDays(AskAgainDays);
            // The comparison is strict. For example, after a request at 10:00 UTC, prompts are
            // allowed only after 10:00 UTC the next day. With no stored time, MinValue makes the
            // delay already expired.
            return DateTime.UtcNow > GetLastConsentRequest() + askAgainDelay;
        }

        private DateTime GetLastConsentRequest()
        {
            string retVal = persistenceManager.GetUserSettingAsString(CurrentUtcStartTimeKey);
            if (string.IsNullOrEmpty(retVal))
            {
                return DateTime.MinValue;
            }

            // Parsed with the invariant culture to match the format SetLastConsentRequest writes.
            return DateTime.Parse(retVal, System.Globalization.CultureInfo.InvariantCulture);
        }

        private void SetLastConsentRequest(DateTime dt)
        {
            persistenceManager.SetUserSetting(CurrentUtcStartTimeKey, dt.ToString(System.Globalization.CultureInfo.InvariantCulture)); 
        }

    }
}
