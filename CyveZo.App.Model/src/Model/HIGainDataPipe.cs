/*
 * Converts gain information between the device's BLE form and the model's form in both directions,
 * registering for GNGainData and GNGainDataP6 alike.
 */
using System.Threading.Tasks;
using BLE.HI;
using BLE.HI.GN;

namespace Model
{
	public class HIGainDataPipe : HIPlatformInstrumentPipe<GNGainData>
	{
		public override string[] ModelProperties => new[] { nameof(HearingInstrument.GainInfo) };

		public override System.Type[] InstrumentProperties => new[] { typeof(GNGainData), typeof(GNGainDataP6) };

		public override void ValueChanged(GNGainData property, HearingInstrument instrument)
		{
			instrument.SetGainInfo(property.GetGainInfo().ToModel(), false);
		}

		public override async Task ApplyValue(GNGainData property, HearingInstrument instrument)
		{
			var gainInfo = instrument.GainInfo.ToBLE();
			// Writes only when the device's value differs from the converted model value.
			if (property.GetGainInfo() != gainInfo)
				await property.SetGainInfo(gainInfo);
		}
	}
}
