/*
 * Read-only pipe that copies the stream's connection flag into IsDeviceConnected. It declares no
 * model properties, and ApplyValue returns a completed task without writing anything.
 */
using System.Threading.Tasks;
using BLE.HI;
using BLE.HI.GN;

namespace Model
{
    /// <inheritdoc />
    public class HIStreamStatusPipe : HIPlatformInstrumentPipe<GNStreamStatus>
    {
        /// <inheritdoc />
        public override string[] ModelProperties => new string[0];

        /// <inheritdoc />
        public override Task ApplyValue(GNStreamStatus property, HearingInstrument instrument)
        {
            return Task.FromResult<object>(null);
        }

        /// <inheritdoc />
        public override void ValueChanged(GNStreamStatus property, HearingInstrument instrument)
        {
            instrument.IsDeviceConnected = property.IsConnected;
        }
    }
}
