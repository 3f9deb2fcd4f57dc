/*
 * Consent answers tied to an origin; ConsentResult is the only member with a setter.
 */
using Model.Consent;

namespace Model
{
    public interface IConsentResponse
    {
        string ConsentId { get; }
        ConsentOrigin ConsentOrigin { get; }
        bool IsServicesGivenByUser { get; }
        bool IsAnalyticGivenByUser { get; }

        ConsentResult ConsentResult { get; set; }

        string OptionalConsent { get;  }
    }
}
