/*
 * Read-only pipe that copies the charger and audio-streaming flags from the instrument's state
 * into the model. It declares no model properties, and ApplyValue returns a completed task.
 */
using System.Threading.Tasks;
using BLE.HI;
using BLE.HI.GN;

namespace Model
{
    /// <inheritdoc />
    public class HIStatePipe : HIPlatformInstrumentPipe<GNHiState>
    {
        /// <inheritdoc />
        public override string[] ModelProperties => new string[0];

        /// <inheritdoc />
        public override Task ApplyValue(GNHiState property, HearingInstrument instrument)
        {
            return Task.FromResult<object>(null);
        }

        /// <inheritdoc />
        public override void ValueChanged(GNHiState property, HearingInstrument instrument)
        {
            // InCharger maps to IsCharging and anything else to NotCharging, so no other charger
            // state is set here.
            instrument.BatteryChargerState = property.InCharger
                ? HIBatteryChargerState.IsCharging
                : HIBatteryChargerState.NotCharging;

            instrument.IsStreamingAudio = property.StreamingAudio;
        }
    }
}
