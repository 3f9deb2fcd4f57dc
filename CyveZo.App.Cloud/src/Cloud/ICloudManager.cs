/*
 * The public entry point for cloud features. Each area (consent, registration, remote fine-tuning,
 * firmware update, service requests and others) is a separate property. RegisterAppAsync registers
 * the app with the given registration info. Several top-level members are marked obsolete, and
 * their attribute messages name the replacement members.
 */
using System;
using System.Threading.Tasks;
using CyveZo.XPlatform.BleIdentifier;
using CyveZo.XPlatform.CloudCommonData;
using CyveZo.XPlatform.CloudCommonData.Models;
using CyveZo.XPlatform.Helpers;

namespace Cloud
{
	public interface ICloudManager
	{
        [Obsolete("Use Consent.CloudAvailabilityChanged instead")]
        event EventHandler CloudAvailabilityChanged;

        [Obsolete("Use Register.AppRegisteredInCloud instead")]
		event EventHandler AppRegisteredInCloud;

        [Obsolete("This shouldn't be visible outside of cloud")]
        string MobileDeviceId { get; }

		AppRegistrationInfo CurrentRegistrationInfo { get; }

        /// <summary>
        /// Using an obsolete member still compiles but produces a warning at each use site.
        /// </summary>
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

        Task RegisterAppAsync(AppRegistrationInfo info);
    }
}
