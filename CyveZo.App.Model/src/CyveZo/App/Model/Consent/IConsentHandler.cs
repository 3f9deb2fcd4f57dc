using System.Threading.Tasks;

namespace Model.Consent
{
    // Decouples the consent handling from the state machine
    public interface IConsentHandler
    {
        /// <summary>
        /// Handles one consent state and returns the result of the flow.
        /// </summary>
        Task<ConsentResult> HandleConsentNeededAsync(IConsentManager mgr, ConsentState state);

        Task<ConsentResult> UserConsentRegistered(IConsentManager mgr, ConsentResponse context);

        /// <summary>
        /// Ends the flow without returning a result.
        /// </summary>
        void AbortConsentFlow(IConsentManager mgr);
    }
}
