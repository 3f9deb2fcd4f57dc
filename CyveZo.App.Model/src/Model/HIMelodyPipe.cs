/*
 * Keeps the aid's melody setting and the model's Melody value in step: model changes are sent with
 * SetMelody as a single byte, and reports from the aid are mapped back through
 * HearingInstrumentMelody, so only defined values reach the model.
 */
using System;
using System.Threading.Tasks;
using BLE.HI;
using BLE.HI.GN;

namespace Model
{
	public class HIMelodyPipe : HIPlatformInstrumentPipe<GNMelody>
	{
		public override string[] ModelProperties => new[] { nameof(HearingInstrument.Melody)};

		public override async Task ApplyValue(GNMelody property, HearingInstrument instrument)
		{
			await property.SetMelody((byte)instrument.Melody);
		}

		public override void ValueChanged(GNMelody property, HearingInstrument instrument)
		{
			// Unknown melody values are ignored; the model keeps its last value.
			var melody = property.GetMelody();

			if (Enum.IsDefined(typeof(HearingInstrumentMelody), melody))
				instrument.Melody = (HearingInstrumentMelody)Enum.ToObject(typeof(HearingInstrumentMelody), melody);
		}
	}
}
