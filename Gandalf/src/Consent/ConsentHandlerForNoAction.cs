/*
 * Maps the consent state straight to a result without showing any UI, and returns tasks that are
 * already complete. HandleConsentNeededAsync picks the result from the state.
 * UserConsentRegistered echoes the response's own result. AbortConsentFlow does nothing. The
 * static constructor resolves the persistence manager singleton once, before the type is first
 * used.
 */
using System.Threading.Tasks;
using Gandalf.Consent.States;
using Model.Consent;
using ConsentState = Model.Consent.ConsentState;
using Model;
using Persistence;
using Common;

namespace Gandalf.Consent
{
    /// <summary>
    /// Consent handler for No_Action
    /// </summary>
    public class ConsentHandlerForNoAction : IConsentHandler
    {
        static IPersistenceManager PersistenceManager { get; }
        /// <summary>
        /// Blocks synchronously on the singleton task, so the first use of this type waits until
        /// the persistence manager is available.
        /// </summary>
        static ConsentHandlerForNoAction()
        {
            var task = Singleton.Get<IPersistenceManager>();
            task.Wait();
            PersistenceManager = task.Result;
        }

        #region Interface implementation

        public void AbortConsentFlow(IConsentManager mgr)
        {
        }

        public Task<ConsentResult> HandleConsentNeededAsync(IConsentManager mgr, ConsentState state)
        {
            ConsentResult result = ConsentResult.Aborted;
            var completionSource = new TaskCompletionSource<ConsentResult>();
            // None gives RegisteredConsentRenewalDeclined and Declined gives
            // RequestSkippedWithdrawn; Certain and every other state keep the initial Aborted.
            if(state == ConsentState.None)
            {
                result = ConsentResult.RegisteredConsentRenewalDeclined;
            }
            else if (state == ConsentState.Declined)
            {
                result = ConsentResult.RequestSkippedWithdrawn;
            }
            else if(state == ConsentState.Certain)
            {
                result = ConsentResult.Aborted;
            }

            // The task is completed before it is returned, so an awaiting caller continues without
            // yielding.
            completionSource.SetResult(result);
            return completionSource.Task;
        }

        public Task<ConsentResult> UserConsentRegistered(IConsentManager mgr, ConsentResponse context)
        {
            var completionSource = new TaskCompletionSource<ConsentResult>();
            // A null response yields Aborted instead of throwing.
            if (context != null)
                completionSource.SetResult(context.ConsentResult);
            else
                completionSource.SetResult(ConsentResult.Aborted);
            return completionSource.Task;
        }

        #endregion
    }
}
