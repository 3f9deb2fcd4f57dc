/*
 * Stores the raw receiver-in-ear detection bytes straight into the model's ReceiverInEar; nothing
 * is written back, as ApplyValue is a no-op and ModelProperties is empty.
 */
using System.Threading.Tasks;
using BLE.HI;
using BLE.HI.GN;

namespace Model
{
	public class HIReceiverInEarPipe : HIPlatformInstrumentPipe<GNRieDetectData>
	{
		public override string[] ModelProperties => new string[0];

        public override Task ApplyValue(GNRieDetectData property, HearingInstrument instrument)
        {
            //RIE detect is set below
            return Task.FromResult<object>(null);
        }

		public override void ValueChanged(GNRieDetectData property, HearingInstrument instrument)
		{
			instrument.ReceiverInEar = property.Data;
		}
	}
}
