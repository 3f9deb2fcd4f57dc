/*
 * Describes a discovered hearing system as a snapshot whose fields are set only inside this
 * assembly and read publicly. The bimodal, trusted-bond and completeness flags are derived from
 * stored fields rather than stored themselves. A small extension also counts how many devices a
 * pairing configuration covers.
 */
using Common.Logging;

using BLE.HI;

namespace Model
{
    public class HearingSystemDescriptor
    {
        #region Properties

        /// <summary>
        /// Starting state before discovery: no configuration, no bimodal partner, no bond, both
        /// sides missing and support undecided; IsRechargeableSupported is not assigned and so
        /// stays false.
        /// </summary>
        internal HearingSystemDescriptor()
        {
            HearingSystemConfiguration      = HearingSystemConfiguration.None;

            BimodallyPairedDeviceUUID       = default(string);
            BimodallyPairedDeviceOwnId      = default(string);

            TrustedBondMethod               = default(HIPlatformTrustedBondMethod);
            TrustedBondRequired             = false;

            DiscoveredHearingSystemStatus   = DiscoveredHearingSystemStatus.IncompleteBothSidesMissing;

            BatteryLevel                    = default(HIPlatformBatteryLevel);
            HearingSystemSupportedStatus    = HearingSystemSupportedStatus.Undecided;
        }

        /// <summary>
        /// Supported status is the only optional argument and falls back to Undecided, matching the
        /// parameterless constructor.
        /// </summary>
        internal HearingSystemDescriptor(
            HearingSystemConfiguration      hearingSystemConfiguration,
            string                          bimodallyPairedDeviceUUID,
            string                          bimodallyPairedDeviceOwnId,
            HIPlatformTrustedBondMethod     trustedBondMethod, 
            bool                            trustedBondRequired,
            DiscoveredHearingSystemStatus   discoveredHearingSystemStatus,
            HIPlatformBatteryLevel          batteryLevel,
            bool                            isRechargeableSupported,
            HearingSystemSupportedStatus    hearingSystemSupportedStatus = HearingSystemSupportedStatus.Undecided
            )
        {
            HearingSystemConfiguration      = hearingSystemConfiguration;

            BimodallyPairedDeviceUUID       = bimodallyPairedDeviceUUID;
            BimodallyPairedDeviceOwnId      = bimodallyPairedDeviceOwnId;

            TrustedBondMethod               = trustedBondMethod;
            TrustedBondRequired             = trustedBondRequired;

            DiscoveredHearingSystemStatus   = discoveredHearingSystemStatus;

            BatteryLevel                    = batteryLevel;
            IsRechargeableSupported         = isRechargeableSupported;

            HearingSystemSupportedStatus    = hearingSystemSupportedStatus;
        }

        public HearingSystemConfiguration HearingSystemConfiguration { get; internal set; }

        // For Bimodal External HIs this is the UUID of the CrossLinked
        public string BimodallyPairedDeviceUUID { get; internal set; }

        // Own Id of CrossLinked
        public string BimodallyPairedDeviceOwnId { get; internal set; }

        /// <summary>
        /// Decided by the partner's own id only; a set UUID with a null or empty own id still reads
        /// as not bimodal.
        /// </summary>
        public bool IsBimodal { get { return !string.IsNullOrEmpty(BimodallyPairedDeviceOwnId); } }

        public HIPlatformTrustedBondMethod TrustedBondMethod { get; internal set; }

        public bool IsP6D1 
        {
            get
            {
                // Any trusted bond method other than the enum's default value counts, so an
                // instance from the parameterless constructor reads false here.
                return TrustedBondMethod != default(HIPlatformTrustedBondMethod);
            }
        }

        public bool TrustedBondRequired { get; internal set; }

        public DiscoveredHearingSystemStatus DiscoveredHearingSystemStatus { get; internal set; }

        /// <summary>
        /// Only the Complete status counts; every incomplete variant, including the initial
        /// both-sides-missing one, gives false.
        /// </summary>
        public bool IsComplete { get { return DiscoveredHearingSystemStatus == DiscoveredHearingSystemStatus.Complete; } }

        public HIPlatformBatteryLevel BatteryLevel { get; internal set; }

        public bool IsRechargeableSupported { get; internal set;}

        public HearingSystemSupportedStatus HearingSystemSupportedStatus { get; internal set; }

        #endregion

        #region Functions

        /// <summary>
        /// Lists stored fields together with the derived IsBimodal, IsP6D1 and IsComplete;
        /// IsRechargeableSupported is not printed.
        /// </summary>
        public override string ToString()
        {
            return string.Format(
                "(HearingSystemConfiguration={0}, BimodallyPairedDeviceUUID=\"{1}\", BimodallyPairedDeviceOwnId=\"{2}\", IsBimodal={3}, HIPlatformTrustedBondMethod={4}, IsP6D1={5}, TrustedBondRequired={6}, DiscoveredHearingSystemStatus={7}, IsComplete={8}, BatteryLevel={9}, HearingSystemSupportedStatus={10})",
                HearingSystemConfiguration, BimodallyPairedDeviceUUID, BimodallyPairedDeviceOwnId, IsBimodal, TrustedBondMethod, IsP6D1, TrustedBondRequired, DiscoveredHearingSystemStatus, IsComplete, BatteryLevel, HearingSystemSupportedStatus);
        }

        #endregion
    }

    public static class PairingConfigurationExtension
    {
        /// <summary>
        /// Maps a pairing configuration to the number of devices it involves: the enum's zero value
        /// gives 0, Both gives 2 and every other value gives 1.
        /// </summary>
        public static int DeviceCount(this PairingConfiguration e)
        {
            switch (e)
            {
                // default(PairingConfiguration) is the value numbered zero, whatever it is named,
                // so an unset field lands here.
                case default(PairingConfiguration):
                    return 0;

                case PairingConfiguration.Both:
                    return 2;

                default:
                    return 1;
            }
        }
    }
}
