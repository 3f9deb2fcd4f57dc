/*
 * Hands the device's available-programs bit vector to the model as it is read; the flow is one
 * way, since ApplyValue does nothing and the empty ModelProperties list keeps model changes from
 * ever selecting this pipe.
 */
using System.Threading.Tasks;
using BLE.HI;
using Common;
using BLE.HI.GN;

namespace Model
{
	public class HIAvailableProgramsPipe : HIPlatformInstrumentPipe<GNAvailablePrograms>
	{
		// Don't define this property as it conflicts with FitProgramsPipe
		public override string[] ModelProperties => new string[0];

		public override void ValueChanged(GNAvailablePrograms property, HearingInstrument instrument)
		{
			BitVector availablePrograms = property.GetAvailablePrograms();
			instrument.ApplyAvailablePrograms(availablePrograms);
        }

        public override Task ApplyValue(GNAvailablePrograms property, HearingInstrument instrument)
        {
            //HearingInstruments cannot receive Available programs
            return Task.FromResult<object>(null);
        }
    }
}
