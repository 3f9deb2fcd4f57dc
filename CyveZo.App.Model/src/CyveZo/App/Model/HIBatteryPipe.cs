/*
 * Keeps the model's BatteryLevel equal to the device's battery level property. The data only flows
 * inward: no model property names are listed, and ApplyValue completes immediately without
 * writing.
 */
using CyveZo.App.HI;
using CyveZo.App.HI.GN;
using System.Threading.Tasks;

namespace CyveZo.App.Model
{
    public class HIBatteryPipe : HIPlatformInstrumentPipe<GNBatteryLevel>
    {
        #region Overrides

        public override string[] ModelProperties => new string[] { };

        public override Task ApplyValue(GNBatteryLevel property, HearingInstrument instrument)
        {
            return Task.FromResult<object>(null);
        }

        public override void ValueChanged(GNBatteryLevel property, HearingInstrument instrument)
        {
            instrument.BatteryLevel = property.GetBatteryLevel();
        }
        #endregion
    }
}
