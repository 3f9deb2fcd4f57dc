/*
 * Describes one discovered hearing system: its configuration, bimodal pairing ids, trusted-bond
 * method, discovery and support status, battery level, rechargeable support and form factor. Only
 * code in this assembly can create it or change its values, because both constructors and every
 * setter are internal, while other code can only read it. IsBimodal, IsP6D1 and IsComplete are
 * computed on each read rather than stored. ToString writes the stored values and these flags on
 * one line for logging.
 */
namespace CyveZo.App.Model
{
    using CyveZo.App.HI;
    using CyveZo.XPlatform.BleIdentifier;

    // description of a single hearing system
    public class HearingSystemDescriptor
    {
        /// <summary>
        /// Starting state before anything is known: no configuration, no pairing, unknown bond
        /// method and battery level, both sides missing and support undecided, while
        /// IsRechargeableSupported keeps the bool default of false.
        /// </summary>
        internal HearingSystemDescriptor()
        {
            HearingSystemConfiguration = HearingSystemConfiguration.None;
            BimodallyPairedDeviceUUID = null;
            BimodallyPairedDeviceOwnId = null;
            TrustedBondMethod = HIPlatformTrustedBondMethod.Unknown;
            TrustedBondRequired = false;
            DiscoveredHearingSystemStatus = DiscoveredHearingSystemStatus.IncompleteBothSidesMissing;
            BatteryLevel = HIPlatformBatteryLevel.Unknown;
            HearingSystemSupportedStatus = HearingSystemSupportedStatus.Undecided;
            FormFactor = null;
        }

        /// <summary>
        /// Support status and form factor are optional and default to Undecided and null, matching
        /// the parameterless constructor.
        /// </summary>
        internal HearingSystemDescriptor(
            HearingSystemConfiguration hearingSystemConfiguration,
            string bimodallyPairedDeviceUUID,
            string bimodallyPairedDeviceOwnId,
            HIPlatformTrustedBondMethod trustedBondMethod,
            bool trustedBondRequired,
            DiscoveredHearingSystemStatus discoveredHearingSystemStatus,
            HIPlatformBatteryLevel batteryLevel,
            bool isRechargeableSupported,
            HearingSystemSupportedStatus hearingSystemSupportedStatus = HearingSystemSupportedStatus.Undecided,
            FormFactor? formFactor = null)
        {
            HearingSystemConfiguration = hearingSystemConfiguration;

            BimodallyPairedDeviceUUID = bimodallyPairedDeviceUUID;
            BimodallyPairedDeviceOwnId = bimodallyPairedDeviceOwnId;

            TrustedBondMethod = trustedBondMethod;
            TrustedBondRequired = trustedBondRequired;

            DiscoveredHearingSystemStatus = discoveredHearingSystemStatus;

            BatteryLevel = batteryLevel;

            IsRechargeableSupported = isRechargeableSupported;

            HearingSystemSupportedStatus = hearingSystemSupportedStatus;
            FormFactor = formFactor;
        }

        public HearingSystemConfiguration HearingSystemConfiguration { get; internal set; }
        public string BimodallyPairedDeviceUUID { get; internal set; }
        public string BimodallyPairedDeviceOwnId { get; internal set; }
        /// <summary>
        /// Only the own id decides bimodality, so a UUID paired with a null or empty own id still
        /// counts as not bimodal.
        /// </summary>
        public bool IsBimodal => !string.IsNullOrEmpty(BimodallyPairedDeviceOwnId);
        public HIPlatformTrustedBondMethod TrustedBondMethod { get; internal set; }
        /// <summary>
        /// Any known trusted-bond method marks the system as P6D1, while Unknown, the parameterless
        /// default, does not.
        /// </summary>
        public bool IsP6D1 => TrustedBondMethod != HIPlatformTrustedBondMethod.Unknown;
        public bool TrustedBondRequired { get; internal set; }
        public DiscoveredHearingSystemStatus DiscoveredHearingSystemStatus { get; internal set; }
        /// <summary>
        /// Only the Complete status counts, so every incomplete status, including the default of
        /// both sides missing, gives false.
        /// </summary>
        public bool IsComplete => DiscoveredHearingSystemStatus == DiscoveredHearingSystemStatus.Complete;
        public HIPlatformBatteryLevel BatteryLevel { get; internal set; }
        public bool IsRechargeableSupported { get; internal set; }
        public HearingSystemSupportedStatus HearingSystemSupportedStatus { get; internal set; }
        public FormFactor? FormFactor { get; internal set; }

        public override string ToString()
        {
            return $"(HearingSystemConfiguration={HearingSystemConfiguration}, BimodallyPairedDeviceUUID=\"{BimodallyPairedDeviceUUID}\", BimodallyPairedDeviceOwnId=\"{BimodallyPairedDeviceOwnId}\", IsBimodal={IsBimodal}, HIPlatformTrustedBondMethod={TrustedBondMethod}, IsP6D1={IsP6D1}, TrustedBondRequired={TrustedBondRequired}, DiscoveredHearingSystemStatus={DiscoveredHearingSystemStatus}, IsComplete={IsComplete}, BatteryLevel={BatteryLevel}, HearingSystemSupportedStatus={HearingSystemSupportedStatus}, FormFactor={FormFactor})";
        }
    }
}
