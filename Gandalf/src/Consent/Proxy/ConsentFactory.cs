/*
 * Holds a single ConsentData built in the static constructor and hands out a freshly deserialized
 * ConsentInfo on each call.
 */
using Model.Consent;

namespace Gandalf.Consent.Proxy
{
    /// <summary>
    /// Returns test consent data.
    /// </summary>
    static class ConsentFactory
    {
        static readonly ConsentData _consentData;

        static ConsentFactory() {
            _consentData = new ConsentData();
        }

        internal static ConsentInfo GetConsentInfo()
        {
            return _consentData.RetrieveAndInitializeConsentInfo();
        }
    }
}
