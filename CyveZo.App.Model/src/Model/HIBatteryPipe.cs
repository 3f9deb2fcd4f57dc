/*
 * Copies the device's battery level into the model whenever the property reports a change; values
 * only flow from device to model, so ApplyValue just returns a finished task.
 */
using System.Threading.Tasks;
using BLE.HI;
using BLE.HI.GN;

namespace Model
{
	public class HIBatteryPipe : HIPlatformInstrumentPipe<GNBatteryLevel>
	{
		public override string[] ModelProperties => new string[0];

        public override Task ApplyValue(GNBatteryLevel property, HearingInstrument instrument)
        {
            //Battery cannot be from Client toward HI
            return Task.FromResult<object>(null);
        }

		public override void ValueChanged(GNBatteryLevel property, HearingInstrument instrument)
		{
			instrument.BatteryLevel = property.GetBatteryLevel();
		}
	}
}
