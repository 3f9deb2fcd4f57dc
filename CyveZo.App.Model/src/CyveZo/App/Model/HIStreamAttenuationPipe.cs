/*
 * Links the device's stream attenuation to the model's per-program volume. An incoming value
 * updates the volume of the program the device names, and a DeviceVolume change writes that volume
 * back to the device.
 */
using System.Threading.Tasks;
using CyveZo.App.HI;
using CyveZo.App.HI.GN;

namespace CyveZo.App.Model
{  
    public class HIStreamAttenuationPipe : HIPlatformInstrumentPipe<GNStreamAttenuation>
    {
        public override string[] ModelProperties => new string[] { "DeviceVolume" };

        public override void ValueChanged(GNStreamAttenuation property, HearingInstrument instrument)
        {
            var attenuation = ((AttenuationProperty)property).GetAttenuation();
            var indexRaw = ((AttenuationProperty)property).GetProgramIndex();
            // Zero attenuation counts as muted: 0 gives Volume(0, muted) and 7 gives Volume(7, not
            // muted).
            instrument.SetDeviceVolumeForProgram((ProgramIndex)indexRaw, new Volume(attenuation, attenuation == 0));
        }

        public override async Task ApplyValue(GNStreamAttenuation property, HearingInstrument instrument)
        {
            var modelVolume = instrument.DeviceVolume;
            // This is the reverse mapping: muted sends 0, otherwise the current volume, and the
            // device is written only when its value differs.
            int suggestedVolume = modelVolume.Muted ? 0 : modelVolume.CurrentVolume;
            if (((AttenuationProperty)property).GetAttenuation() != suggestedVolume) {
                await ((AttenuationProperty)property).SetAttenuation((byte)suggestedVolume);
            }
        }
    }
}
