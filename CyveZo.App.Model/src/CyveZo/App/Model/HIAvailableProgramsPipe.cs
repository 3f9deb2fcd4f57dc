/*
 * Forwards the device's list of available programs to the model through ApplyAvailablePrograms on
 * each property change. The data only flows inward: ApplyValue returns a completed task without
 * writing, and no model property names are listed.
 */
using CyveZo.App.HI;
using CyveZo.App.HI.GN;
using System.Threading.Tasks;

namespace CyveZo.App.Model
{
    public class HIAvailableProgramsPipe : HIPlatformInstrumentPipe<GNAvailablePrograms>
    {
        #region Overrides
        public override string[] ModelProperties => new string[] { };

        public override void ValueChanged(GNAvailablePrograms property, HearingInstrument instrument)
        {
            var availableProgramsProperty = property.GetAvailablePrograms();
            instrument.ApplyAvailablePrograms(availableProgramsProperty);
        }

        public override Task ApplyValue(GNAvailablePrograms property, HearingInstrument instrument)
        {
            return Task.FromResult<object>(null);
        }
        #endregion
    }
}
