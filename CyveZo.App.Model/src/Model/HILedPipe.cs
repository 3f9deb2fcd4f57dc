/*
 * Keeps the aid's LED setting and the model's Led value in step: model changes are sent with
 * SetLed as a single byte, and reports from the aid are mapped back through HearingInstrumentLed.
 */
using System;
using System.Threading.Tasks;
using BLE.HI;
using BLE.HI.GN;

namespace Model
{
	public class HILedPipe : HIPlatformInstrumentPipe<GNLed>
	{
		public override string[] ModelProperties => new[] { nameof(HearingInstrument.Led) };

		public override async Task ApplyValue(GNLed property, HearingInstrument instrument)
		{
			await property.SetLed((byte)instrument.Led);
		}

		public override void ValueChanged(GNLed property, HearingInstrument instrument)
		{
			// Unknown LED values are ignored; the model keeps its last value.
			var led = property.GetLed();

			// Enum.ToObject builds the enum value only after IsDefined has accepted the raw value.
			if (Enum.IsDefined(typeof(HearingInstrumentLed), led))
				instrument.Led = (HearingInstrumentLed)Enum.ToObject(typeof(HearingInstrumentLed), led);
		}
	}
}
