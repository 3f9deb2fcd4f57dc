/*
 * Implements IConsentManager with fixed behaviour. Both consent reads return ConsentInfo
 * deserialized from the bundled resource. The single-argument RequestConsentAsync and
 * ScheduleConsentAsync complete at once with Aborted. Handler registration is ignored. The
 * remaining methods and properties throw NotSupportedException.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Model;
using Model.Consent;

namespace Gandalf.Consent.Proxy
{
    /// <summary>
    /// Consent manager proxy to handle consent needs that differ for different implementations.
    /// </summary>
    public class ConsentManagerProxy : IConsentManager
    {
        /// <summary>
        /// Both getter and setter throw, so code that reads or assigns the consent context fails
        /// against this class.
        /// </summary>
        public IConsentContext ConsentContextInstance { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }

        public bool IsConsentScheduled => throw new NotSupportedException();

        public event EventHandler WillExit;

        public void AbortConsentFlow()
        {
            throw new NotSupportedException();
        }

        public void BeginScheduledConsentRequest()
        {
            throw new NotSupportedException();
        }

        public IConsentHandler GetConsentHandlerForstate(ConsentState state)
        {
            throw new NotSupportedException();
        }

        public Task<ConsentInfo> GetLatestConsentAsync()
        {
            // Each call deserializes a new instance, so a caller can change the result without
            // affecting later calls.
            return Task.FromResult(ConsentFactory.GetConsentInfo());
        }

        public Task<ConsentInfo> GetUserConsentAsync()
        {
            return Task.FromResult(ConsentFactory.GetConsentInfo());
        }

        public Task<ConsentInfo> GetUserConsentStatusAsync()
        {
            throw new NotSupportedException();
        }

        public Task GiveConsentAsync(ConsentResponse result)
        {
            throw new NotSupportedException();
        }

        public Task GiveConsentAsync(string consentId, ConsentResult result)
        {
            throw new NotSupportedException();
        }

        public Task<ConsentResult> PersistUserConsent(ConsentResponse context)
        {
            throw new NotSupportedException();
        }

        public Task<ConsentResult> PersistUserConsent(ConsentInfo consentInfo)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Nothing is stored, so GetConsentHandlerForstate cannot return a registered handler.
        /// </summary>
        public void RegisterConsentHandlerForStates(IConsentHandler handler, IEnumerable<ConsentState> states)
        {
        }

        public Task<ConsentResult> RequestConsentAsync(ConsentState state)
        {
            // Returns a completed Aborted result whatever the state; the two-argument overload
            // throws instead.
            return Task.FromResult(ConsentResult.Aborted);
        }

        public Task<ConsentResult> RequestConsentAsync(ConsentState state, bool requestInitiatedByUser)
        {
            throw new NotSupportedException();
        }

        public Task<ConsentResult> ScheduleConsentAsync(ConsentState state)
        {
            // Completes at once with Aborted; nothing is scheduled.
            return Task.FromResult(ConsentResult.Aborted);
        }

        public void UpdateNotificationsCount(ConsentResult result)
        {
            throw new NotSupportedException();
        }
    }
}
