/*
 * Exposes consent operations in app-level ConsentInfo terms, without the device and instrument
 * arguments that ICloudAgent's consent calls require. It also publishes cloud availability and RFU
 * consent state.
 */
using System;
using System.Threading.Tasks;
using CyveZo.App.Model;
using CyveZo.App.Model.Consent;
using CyveZo.XPlatform.CloudCommonData.Models;

namespace CyveZo.App.Cloud
{
    /// <summary>
    /// HIPPA compliance
    /// <para> Cloud manager should be decommissioned </para>
    /// </summary>
    public interface ICloudConsent
    {
        Task<ConsentInfo> GetLatestConsentAsync(string storeId, string hcpId);

        Task<ConsentInfo> GetPatientConsentedInfoAsync();

        Task<ConsentInfo> GetPatientConsentStatusAsync();

        Task UpdateConsent(IConsentResponse consentResponse);

        Task SubmitConsent(IConsentResponse consentResponse);

        /// <summary>
        /// consentModel defaults to null, so callers may invoke this without a model.
        /// </summary>
        Task<ConsentInfo> UpdateCloudAvailabilityFromConsentStatus(ConsentModel consentModel = null);

        event EventHandler CloudAvailabilityChanged;

        bool IsRFUConsentGiven { get; }

        /// <summary>
        /// Read-only here; listeners are notified through CloudAvailabilityChanged.
        /// </summary>
        CloudAvailabilityInfo CloudAvailability { get; }
    }
}
