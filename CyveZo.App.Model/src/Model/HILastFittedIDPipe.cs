/*
 * Keeps the aid's last fitted ID and the model's LastFittedId in step: notifications from the aid
 * copy GetLastFittedID into the model, and model changes write the ID's raw bytes back to the aid.
 */
using System;
using System.Threading.Tasks;
using BLE.HI;
using BLE.HI.GN;

namespace Model
{
	public class HILastFittedIDPipe : HIPlatformInstrumentPipe<GNLastFittedID>
	{
		public override string[] ModelProperties => new [] { nameof(HearingInstrument.LastFittedId) };

		public override async Task ApplyValue(GNLastFittedID property, HearingInstrument instrument)
		{
			// BitConverter uses the machine's byte order.
			await property.Write(BitConverter.GetBytes(instrument.LastFittedId));
		}

		public override void ValueChanged(GNLastFittedID property, HearingInstrument instrument)
		{
			instrument.LastFittedId = property.GetLastFittedID();
		}
	}
}
