/*
 * Reads the device's default microphone and streamer attenuation into the model's default volumes;
 * the empty ModelProperties list means model changes never route here.
 */
using System.Threading.Tasks;
using BLE.HI;
using BLE.HI.GN;

namespace Model
{
	public class HIAttenuationDefaults : HIPlatformInstrumentPipe<GNAttenuationDefaults>
	{
		public override string[] ModelProperties => new string[0];

        public override Task ApplyValue(GNAttenuationDefaults property, HearingInstrument instrument)
        {
            //Default attenuation cannot be set, so will always be up to date
            return Task.FromResult<object>(null);
        }

		public override void ValueChanged(GNAttenuationDefaults property, HearingInstrument instrument)
		{
			// A reading of 0 gives Volume(0, true); any other reading n gives Volume(n, false),
			// and the streamer default follows the same rule.
			instrument.DefaultMicrophoneVolume = new Volume(property.GetDefaultMicrophoneAttenuation(), (property.GetDefaultMicrophoneAttenuation() == 0));
			instrument.DefaultDeviceVolume = new Volume(property.GetDefaultStreamerAttenuation(), (property.GetDefaultStreamerAttenuation() == 0));
		}
	}
}
