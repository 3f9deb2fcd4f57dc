/*
 * Keeps the model's SelectedProgramIndex and the device's current active program in step, in both
 * directions. Each direction raises OngoingProgramChange before the change and lowers it about 10
 * ms after the assignment or write.
 */
using CyveZo.App.HI;
using CyveZo.App.HI.GN;
using System.Threading.Tasks;

namespace CyveZo.App.Model
{
    public class HICurrentActiveProgramPipe : HIPlatformInstrumentPipe<GNCurrentActiveProgram>
    {

        #region Overrides
        public override string[] ModelProperties => new string[] { "SelectedProgramIndex" };

        /// <summary>
        /// Declared async void, so the caller cannot await it. The flag is lowered after the delay,
        /// when the caller has already returned.
        /// </summary>
        public override async void ValueChanged(GNCurrentActiveProgram property, HearingInstrument instrument)
        {
            instrument.OngoingProgramChange = true;
            instrument.SelectedProgramIndex = (ProgramIndex)property.GetProgramIndexSelector();
            await Task.Delay(10);
            instrument.OngoingProgramChange = false;
        }

        public override async Task ApplyValue(GNCurrentActiveProgram property, HearingInstrument instrument)
        {
            try
            {
                instrument.OngoingProgramChange = true;
                var newValue = (byte)instrument.SelectedProgramIndex;

                await property.SetCurrentActiveProgram(newValue);
                await Task.Delay(10);
            }
            finally
            {
                // Placed in finally so the flag is lowered even when the write or the delay
                // throws.
                instrument.OngoingProgramChange = false;
            }
        }
        #endregion
    }
}
