/*
 * Two-way pipe for stream attenuation. ValueChanged puts the instrument's attenuation into the
 * device volume of the program it names. ApplyValue writes the model's DeviceVolume back, which is
 * the one model property this pipe declares.
 */
using System.Threading.Tasks;
using BLE.HI;
using BLE.HI.GN;

namespace Model
{
    /// <inheritdoc />
    public class HIStreamAttenuationPipe : HIPlatformInstrumentPipe<GNStreamAttenuation>
    {
        /// <inheritdoc />
        public override string[] ModelProperties => new[]
        {
            nameof(HearingInstrument.DeviceVolume)
        };

        /// <inheritdoc />
        public override void ValueChanged(GNStreamAttenuation property, HearingInstrument instrument)
        {
            var deviceAttenuation = property.GetAttenuation();
            var programIndex = property.GetProgramIndex();
                
            // An attenuation of 0 counts as muted: 0 gives a muted Volume of 0, while 5 gives an
            // unmuted Volume of 5.
            instrument.SetDeviceVolumeForProgram(
                (ProgramIndex) programIndex,
                new Volume(deviceAttenuation, deviceAttenuation == 0));
        }

        /// <inheritdoc />
        public override async Task ApplyValue(GNStreamAttenuation property, HearingInstrument instrument)
        {
            var currentVolume = instrument.DeviceVolume;
            // A muted volume is written as 0, the same rule ValueChanged uses, so a muted volume
            // that is read back stays muted.
            var value = currentVolume.Muted ? 0 : currentVolume.CurrentVolume;

            // The write is skipped when the value already matches, such as right after
            // ValueChanged has set the model from the instrument.
            if (property.GetAttenuation() != value)
            {
                await property.SetAttenuation((byte) value);
            }
        }
    }
}
