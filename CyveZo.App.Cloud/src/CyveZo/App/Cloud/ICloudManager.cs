/*
 * Gathers the cloud features behind one entry point: each property returns a per-feature interface
 * such as consent, registration, fine-tuning, firmware update, service requests, rendezvous or
 * factory reset. A few members marked Obsolete duplicate members that now live on those feature
 * interfaces, such as the events on Consent and Register and the ratings model on FR. New code
 * should go through the feature properties.
 */
using CyveZo.App.Model;
using CyveZo.App.Model.Cloud;
using CyveZo.App.Model.Consent;
using CyveZo.XPlatform.CloudCommonData.Models;
using CyveZo.XPlatform.HardwareExtensions;
using System.Threading.Tasks;
using CyveZo.XPlatform.CloudAgentMobile.Rendezvous.Models;
using System;

namespace CyveZo.App.Cloud
{
    /// <summary>
    /// HIPPA compliance
    /// <para> Cloud manager should be decommissioned </para>
    /// </summary>
    public interface ICloudManager
    {
        [Obsolete("Use Consent.CloudAvailabilityChanged instead")]
        event EventHandler CloudAvailabilityChanged;

        [Obsolete("Use Register.AppRegisteredInCloud instead")]
        event EventHandler AppRegisteredInCloud;

        [Obsolete("This shouldn't be visible outside of cloud")]
        string MobileDeviceId { get; }

        /// <summary>
        /// Read-only view of registration info; it is supplied through RegisterAppAsync, which
        /// takes the same AppRegistrationInfo type.
        /// </summary>
        AppRegistrationInfo CurrentRegistrationInfo { get; }

        [Obsolete("This has dual meaning but resolved in checking the network state. Users should use INetworkMonitor directly")]
        bool IsCloudAvailable { get; }

        [Obsolete("Use FR.RemoteFineTuningRatingsModel")]
        RemoteFineTuningRatingsModel RemoteFineTuningRatingsModel { get; }

        ICloudADL ADL { get; }

        ICloudConsent Consent { get; }

        ICloudDHR DHR { get; }

        ICloudFR FR { get; }

        ICloudRegister Register { get; }

        ICloudRFT RFT { get; }

        ICloudRFU RFU { get; }

        ICloudRSR RSR { get; }

        ICloudTransducer Transducer { get; }

        ICloudRendezvous Rendezvous { get; }

        ICloudFactoryReset FactoryReset { get; }

        ICloudHIMessage HIMessage { get; }

        ICloudHearingProfileUpload HearingProfileUpload { get; }

        /// <summary>
        /// The only operation declared directly on the manager; everything else goes through the
        /// feature properties.
        /// </summary>
        Task RegisterAppAsync(AppRegistrationInfo info);

    }
}
