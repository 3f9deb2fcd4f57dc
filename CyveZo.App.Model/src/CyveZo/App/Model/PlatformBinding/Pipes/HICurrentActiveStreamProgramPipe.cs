/*
 * Keeps the active stream source slot in step both ways: the device's active streamer sets
 * CurrentStreamSourceSlotIndex, and a change to that property is written back as a byte.
 */
using System.Threading.Tasks;
using BLE.HI.GN;

namespace Model.PlatformBinding.Pipes
{
    public class HICurrentActiveStreamProgramPipe : HIPlatformInstrumentPipe<GNCurrentActiveStreamProgram>
    {
        public override string[] ModelProperties => new string[] { "CurrentStreamSourceSlotIndex" };

        public override Task ApplyValue(GNCurrentActiveStreamProgram property, HearingInstrument instrument)
        {
            // Convert.ToByte throws before any task is returned if the index does not fit a byte,
            // and InvokeApplyValue catches it.
            return property.SetCurrentStreamSource(System.Convert.ToByte(instrument.CurrentStreamSourceSlotIndex));
        }

        public override void ValueChanged(GNCurrentActiveStreamProgram property, HearingInstrument instrument)
        {
            var index = property.GetCurrentActiveStreamer();
            instrument.CurrentStreamSourceSlotIndex = index;
        }
    }
}
