/*
 * Translates the device's reported stream type into the instrument's mix-in state; this pipe only
 * reads from the device.
 */
using System.Threading.Tasks;
using CyveZo.App.HI.GN;

namespace CyveZo.App.Model
{
    public class HIStreamTypePipe : HIPlatformInstrumentPipe<GNStreamType>
    {
        public override string[] ModelProperties => new string[] { };

        public override Task ApplyValue(GNStreamType property, HearingInstrument instrument)
        {
            return Task.FromResult<object>(null);
        }

        public override void ValueChanged(GNStreamType property, HearingInstrument instrument)
        {
            var type = property.StreamType;
            // Five stream types map to named mix-in states, and any other value, including ones
            // added later to StreamType, becomes NoMixIn.
            switch (type) {
                case StreamType.DeviceLeWithoutFilter:
                    instrument.MixInState = HIMixInState.LEConnected;
                    break;
                case StreamType.DeviceThirdParty:
                    instrument.MixInState = HIMixInState.Sas;
                    break;
                case StreamType.DeviceSpouseMic:
                    instrument.MixInState = HIMixInState.SpouseMic;
                    break;
                // Bluetooth off maps to the bridge state rather than to NoMixIn.
                case StreamType.BluetoothOff:
                    instrument.MixInState = HIMixInState.BluetoothBridge;
                    break;
                case StreamType.DeviceLeBroadcast:
                    instrument.MixInState = HIMixInState.LEBroadcast;
                    break;
                default:
                    instrument.MixInState = HIMixInState.NoMixIn;
                    break;
            }
        }
    }
}
