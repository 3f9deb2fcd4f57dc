/*
 * Writes the tap-gesture enable flags from the model to the device when either named model
 * property changes; device values are never read back into the model.
 */
using System.Threading.Tasks;
using BLE.HI.GN;

namespace Model.PlatformBinding.Pipes
{
    public class HIAccelerationTapConfigPipe : HIPlatformInstrumentPipe<GNAccelerometerTapConfig>
    {
        public override string[] ModelProperties => new string[] { "AnswerCallsTapFeatureEnabled", "ChangeProgramTapFeatureEnabled" };

        public override void ValueChanged(GNAccelerometerTapConfig property, HearingInstrument instrument)
        {
        }

        /// <summary>
        /// There is no await, so this runs synchronously and writes both flags, program change
        /// first, whichever property triggered it.
        /// </summary>
        public override async Task ApplyValue(GNAccelerometerTapConfig property, HearingInstrument instrument)
        {
            // Write the enabled.
            property.SetProgramAndCallEnable(instrument.ChangeProgramTapFeatureEnabled, instrument.AnswerCallsTapFeatureEnabled);
        }
    }
}
