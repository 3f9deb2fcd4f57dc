/*
 * Maps the device's microphone attenuation to the model's per-program microphone volume.
 * ApplyValue writes the model's current microphone volume back to the device.
 */
using CyveZo.App.HI;
using CyveZo.App.HI.GN;
using System.Threading.Tasks;

namespace CyveZo.App.Model
{
    public class HIMicrophoneAttenuationPipe : HIPlatformInstrumentPipe<GNMicAttenuation>
    {
        #region Overrides
        public override string[] ModelProperties => new string[] { "MicrophoneVolume" };

        public override void ValueChanged(GNMicAttenuation property, HearingInstrument instrument)
        {
            var attenuation = property.GetAttenuation();
            var programIndex = property.GetProgramIndex();

            // Zero means muted. A reading of 0 for program 2 becomes Volume(0, true) on program 2,
            // and a reading of 7 becomes Volume(7, false).
            instrument.SetMicrophoneVolumeForProgram((ProgramIndex)programIndex, new Volume(attenuation, attenuation == 0));
        }

        public override async Task ApplyValue(GNMicAttenuation property, HearingInstrument instrument)
        {
            var wantedValue = instrument.MicrophoneVolume;
            // A muted volume is written as 0, matching ValueChanged. The write is skipped when the
            // device already reports the wanted value, and the byte cast keeps only the low 8
            // bits.
            var wantedAttenuation = wantedValue.Muted ? 0 : wantedValue.CurrentVolume;

            if (property.GetAttenuation() != wantedAttenuation)
            {
                await property.SetAttenuation((byte)wantedAttenuation);
            }
        }

        #endregion
    }
}
