/*
 * The public consent area. It fetches the latest, the consented and the current consent
 * information, submits or updates the user's response, and reports cloud availability.
 * UpdateConsentStatusAsync takes an optional model, which defaults to null.
 */
using System;
using System.Threading.Tasks;
using Model;
using Model.Consent;

namespace Cloud
{
    public interface ICloudConsent
    {
        event EventHandler CloudAvailabilityChanged;

        bool IsRFUConsentGiven { get; }

        CloudAvailabilityInfo CloudAvailability { get; }

        Task<ConsentInfo> GetLatestConsentAsync();

        Task<ConsentInfo> GetPatientConsentedInfoAsync();

        Task<ConsentInfo> GetPatientConsentStatusAsync();

        Task UpdateConsent(ConsentResponse consentResponse);

        Task SubmitConsent(ConsentResponse consentResponse);

        Task<ConsentInfo> UpdateConsentStatusAsync(CyveZo.XPlatform.CloudCommonData.Models.ConsentModel consentModel = null);
    }
}
