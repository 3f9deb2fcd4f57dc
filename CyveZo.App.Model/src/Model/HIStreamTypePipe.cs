/*
 * Read-only pipe that turns the instrument's stream type into the model's MixInState. ApplyValue
 * writes nothing, and the pipe declares no model properties.
 */
using System.Threading.Tasks;
using BLE.HI;
using BLE.HI.GN;

namespace Model
{
    /// <inheritdoc />
    public class HIStreamTypePipe : HIPlatformInstrumentPipe<GNStreamType>
    {
        /// <inheritdoc />
        public override string[] ModelProperties => new string[0];

        /// <inheritdoc />
        public override Task ApplyValue(GNStreamType property, HearingInstrument instrument)
        {
            return Task.FromResult<object>(null);
        }

        /// <inheritdoc />
        public override void ValueChanged(GNStreamType property, HearingInstrument instrument)
        {
            var type = property.StreamType;
            // This is the default for every stream type other than the two mix-in types, so any
            // other type, including ones added later, reads as NoMixIn.
            var mixInState = HIMixInState.NoMixIn;

            if (type == StreamType.iPhoneMixIn)
            {
                mixInState = HIMixInState.iPhoneMixIn;
            }
            else if (type == StreamType.BTBMixIn)
            {
                mixInState = HIMixInState.BTBMixIn;
            }

            instrument.MixInState = mixInState;
        }
    }
}
