/*
 * Maps the device state flags onto four instrument fields: charging, in-charger, battery
 * maintenance and audio streaming. This pipe only reads from the device.
 */
using System.Threading.Tasks;
using CyveZo.App.HI.GN;

namespace CyveZo.App.Model
{
    public class HIStatePipe : HIPlatformInstrumentPipe<GNHiState>
    {   
        public override string[] ModelProperties => new string[] { };

        public override Task ApplyValue(GNHiState property, HearingInstrument instrument)
        {
            return Task.FromResult<object>(null);
        }

        public override void ValueChanged(GNHiState property, HearingInstrument instrument)
        {
            // Only two states come from here, so not charging is always reported as Full.
            instrument.BatteryChargingState = property.IsCharging ? HIBatteryChargingState.Charging : HIBatteryChargingState.Full;
            instrument.InCharger = property.InCharger;
            instrument.BatteryInMaintenance = property.InMaintenance;
            instrument.IsStreamingAudio = property.StreamingAudio;
        }
    }
}
