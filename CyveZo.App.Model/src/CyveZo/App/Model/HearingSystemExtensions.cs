/*
 * Derives system-level state from the left and right instruments. It combines the charger state of
 * both sides, or finds the BiCros receiver. The receiver is the first paired instrument that does
 * not support BiCros transmitter mode.
 */
namespace Model
{
    public static class HearingSystemExtensions
    {
        /// <summary>
        /// Checks only for the Charging state, so any other charger state on a side counts as not
        /// charging.
        /// </summary>
        public static ChargingConfiguration GetChargingConfiguration(this IHearingSystem hearingSystem)
        {
            var leftCharging = hearingSystem.HILeft.BatteryChargerState == HIBatteryChargerState.Charging;
            var rightCharging = hearingSystem.HIRight.BatteryChargerState == HIBatteryChargerState.Charging;

            ChargingConfiguration configuration;
            if (leftCharging && rightCharging)
                configuration = ChargingConfiguration.Both;
            else if (leftCharging)
                configuration = ChargingConfiguration.Left;
            else if (rightCharging)
                configuration = ChargingConfiguration.Right;
            else
                configuration = ChargingConfiguration.None;

            return configuration;
        }

        /// <summary>
        /// Only the first paired instrument without transmitter mode decides the result. It returns
        /// false if no instruments are paired or all of them are transmitters.
        /// </summary>
        public static bool IsBiCrosReceiverConnected(this IHearingSystem hearingSystem)
        {
            foreach (HearingInstrument hearingInstrument in hearingSystem.GetPairedHearingInstruments())
            {
                if (hearingInstrument.SupportedHIFeatures.Contains(SupportedFeatures.BiCrosTransmitterMode))
                {
                    continue;
                }
                return hearingInstrument.State == HearingInstrumentState.Connected;
            }

            return false;
        }

        /// <summary>
        /// Same receiver selection as the connection check, but it also requires battery charging
        /// support. A receiver that is charging without declaring support still returns false.
        /// </summary>
        public static bool IsBiCrosReceiverCharging(this IHearingSystem hearingSystem)
        {
            foreach (HearingInstrument hearingInstrument in hearingSystem.GetPairedHearingInstruments())
            {
                if (hearingInstrument.SupportedHIFeatures.Contains(SupportedFeatures.BiCrosTransmitterMode))
                {
                    continue;
                }

                return hearingInstrument.BatteryChargingSupported &&
                       hearingInstrument.BatteryChargerState == HIBatteryChargerState.Charging;
            }

            return false;
        }

        /// <summary>
        /// Returns null when no paired instrument lacks transmitter mode, so callers must check for
        /// null.
        /// </summary>
        public static IHearingInstrument GetBiCrosReceiver(this IHearingSystem hearingSystem)
        {
            foreach (HearingInstrument hearingInstrument in hearingSystem.GetPairedHearingInstruments())
            {
                if (hearingInstrument.SupportedHIFeatures.Contains(SupportedFeatures.BiCrosTransmitterMode))
                {
                    continue;
                }

                return hearingInstrument;
            }

            return null;
        }
    }
}
