/*
 * Keeps the model's ActiveVent and the device's active-vent property in step, writing the enum as
 * a byte and accepting only read-back values that ActiveVentState defines.
 */
using System;
using System.Threading.Tasks;
using BLE.HI;
using BLE.HI.GN;

namespace Model
{
	public class HIActiveVentPipe : HIPlatformInstrumentPipe<GNActiveVent>
	{
		public override string[] ModelProperties => new [] { nameof(HearingInstrument.ActiveVent) };

		public override Task ApplyValue(GNActiveVent property, HearingInstrument instrument)
		{
			return property.SetActiveVent(Convert.ToByte(instrument.ActiveVent));
		}

		public override void ValueChanged(GNActiveVent property, HearingInstrument instrument)
		{
			var activeVent = property.GetActiveVent();

			// An undefined raw value is dropped, so the model keeps its previous state.
			if (Enum.IsDefined(typeof(ActiveVentState), activeVent))
				instrument.ActiveVent = (ActiveVentState)Enum.ToObject(typeof(ActiveVentState), activeVent);
		}
	}
}
