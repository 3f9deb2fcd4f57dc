/*
 * Copies the device's sealing status into instrument.SealingStatus; this pipe only reads from the
 * device.
 */
using System.Threading.Tasks;
using BLE.HI.GN;

namespace Model.PlatformBinding.Pipes
{
    public class HISealingPipe : HIPlatformInstrumentPipe<GNSealingProperty>
    {
        public override string[] ModelProperties => new string[] { };

        public override Task ApplyValue(GNSealingProperty property, HearingInstrument instrument)
        {
            return Task.FromResult<object>(null);
        }

        public override void ValueChanged(GNSealingProperty property, HearingInstrument instrument)
        {
            instrument.SealingStatus = property.GetSealing();
        }
    }
}
