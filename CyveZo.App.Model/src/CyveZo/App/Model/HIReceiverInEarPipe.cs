/*
 * Copies the device's receiver-in-ear detection data into instrument.ReceiverInEar; nothing flows
 * back, because ModelProperties is empty and ApplyValue completes at once.
 */
using CyveZo.App.HI.GN;
using CyveZo.App.HI.Platform;
using System.Threading.Tasks;

namespace CyveZo.App.Model
{
    public class HIReceiverInEarPipe : HIPlatformInstrumentPipe<GNRieDetectData>
    {
        public override string[] ModelProperties => new string[] { };

        public override Task ApplyValue(GNRieDetectData property, HearingInstrument instrument)
        {
            return Task.FromResult<object>(null);
        }

        public override void ValueChanged(GNRieDetectData property, HearingInstrument instrument)
        {
            // Reads the raw Data through the PlatformProperty base.
            instrument.ReceiverInEar = ((PlatformProperty)property).Data;
        }
    }
}
