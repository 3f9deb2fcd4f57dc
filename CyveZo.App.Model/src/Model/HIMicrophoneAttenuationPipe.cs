/*
 * Syncs microphone attenuation: device reports land on the volume of the program they name, while
 * model changes write the current microphone volume, or 0 when muted, to the device.
 */
using System.Threading.Tasks;
using BLE.HI;
using BLE.HI.GN;

namespace Model
{
	public class HIMicrophoneAttenuationPipe : HIPlatformInstrumentPipe<GNMicAttenuation>
	{
		public override string[] ModelProperties => new[] { nameof(HearingInstrument.MicrophoneVolume) };

		public override void ValueChanged(GNMicAttenuation property, HearingInstrument instrument)
		{
			var attenuation = property.GetAttenuation();
			var program = property.GetProgramIndex();

			// The report's own program index picks the target program, and an attenuation of 0
			// sets the second Volume argument to true.
			instrument.SetMicrophoneVolumeForProgram((ProgramIndex)program, new Volume(attenuation, attenuation == 0));
        }

		public override async Task ApplyValue(GNMicAttenuation property, HearingInstrument instrument)
		{
			var microphoneVolume = instrument.MicrophoneVolume;
			var attenuation = microphoneVolume.Muted ? 0 : microphoneVolume.CurrentVolume;
			if (property.GetAttenuation() != attenuation)
				await property.SetAttenuation((byte)attenuation);
		}
	}
}
