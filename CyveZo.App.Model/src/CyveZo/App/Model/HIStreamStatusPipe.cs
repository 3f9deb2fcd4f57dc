/*
 * Copies connection state and the current stream status from the device into the instrument;
 * nothing is written back.
 */
using System.Threading.Tasks;
using CyveZo.App.HI.GN;

namespace CyveZo.App.Model
{
    public class HIStreamStatusPipe : HIPlatformInstrumentPipe<GNStreamStatus>
    {
        public override string[] ModelProperties => new string[] { };

        public override Task ApplyValue(GNStreamStatus property, HearingInstrument instrument)
        {
            return Task.FromResult<object>(null);
        }

        public override void ValueChanged(GNStreamStatus property, HearingInstrument instrument)
        {
            // Both fields come from the same device property, so they update together.
            instrument.IsDeviceConnected = property.IsConnected;
            instrument.StreamStatusType = property.GetCurrentStreamStatus();
        }
    }
}
