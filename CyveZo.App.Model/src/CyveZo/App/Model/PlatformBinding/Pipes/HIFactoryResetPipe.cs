/*
 * Reports the device's factory-reset response into instrument.FactoryResetState; this pipe only
 * reads from the device.
 */
using System.Threading.Tasks;
using BLE.HI.GN;

namespace Model.PlatformBinding.Pipes
{
    public class HIFactoryResetPipe : HIPlatformInstrumentPipe<GNFactoryReset>
    {
        public override string[] ModelProperties => new string[] { };

        public override Task ApplyValue(GNFactoryReset property, HearingInstrument instrument)
        {
            return Task.FromResult<object>(null);
        }

        public override void ValueChanged(GNFactoryReset property, HearingInstrument instrument)
        {
            var response = property.GetFactoryResetResponse();
            // The raw response is cast without a range check, so an unknown code is stored as an
            // unnamed enum value.
            instrument.FactoryResetState = (FactoryResetState)response;
        }
    }
}
