/*
 * Manages consent. Handlers are registered for a set of ConsentState values and looked up by
 * state. Consent is requested, given, persisted and read back through async methods, and a
 * scheduled request can be started. The manager also exposes a WillExit event.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Model.Consent
{
    public interface IConsentManager
    {
        IConsentContext ConsentContextInstance { get; set; }
        IConsentHandler GetConsentHandlerForstate(ConsentState state);
        void RegisterConsentHandlerForStates(IConsentHandler handler, IEnumerable<ConsentState> states);
        Task<ConsentInfo> GetLatestConsentAsync();
        Task<ConsentInfo> GetUserConsentAsync();
        Task<ConsentInfo> GetUserConsentStatusAsync();
        Task GiveConsentAsync(ConsentResponse result);
        Task<ConsentResult> PersistUserConsent(ConsentResponse context);
        /// <summary>
        /// requestInitiatedByUser defaults to true, so a caller that starts a request without user
        /// action must pass false explicitly.
        /// </summary>
        Task<ConsentResult> RequestConsentAsync(ConsentState state, bool requestInitiatedByUser = true);
        void AbortConsentFlow();
        void UpdateNotificationsCount(ConsentResult result);
        event EventHandler WillExit;
        bool IsConsentScheduled { get; }

        void BeginScheduledConsentRequest();
    }
}
