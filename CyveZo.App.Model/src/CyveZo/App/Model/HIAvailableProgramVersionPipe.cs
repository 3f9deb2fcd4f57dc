/*
 * Copies the device's available programs version into the model whenever the property changes. The
 * pipe declares no model properties, and its ApplyValue writes nothing and returns an already
 * completed task.
 */
using CyveZo.App.Accessory;
using BLE.HI;
using BLE.HI.GN;
using System.Threading.Tasks;

namespace Model
{
    public class HIAvailableProgramVersionPipe : HIPlatformInstrumentPipe<GNAvailableProgramsVersion>
    {
        #region Overrides

        public override string[] ModelProperties => new string[] { };

        public override void ValueChanged(GNAvailableProgramsVersion property, HearingInstrument instrument)
        {
            instrument.AvailableProgramsVersion = property.GetAvailableProgramsVersion();
        }

        public override Task ApplyValue(GNAvailableProgramsVersion property, HearingInstrument instrument)
        {
            return Task.FromResult<object>(null);
        }
        #endregion
    }
}
