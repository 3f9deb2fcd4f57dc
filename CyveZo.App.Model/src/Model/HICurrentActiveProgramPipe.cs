/*
 * Mirrors the selected program between model and device in both directions, and keeps
 * OngoingProgramChange true while each transfer runs, clearing it about 10 ms afterwards.
 */
using System;
using System.Threading.Tasks;
using BLE.HI;
using BLE.HI.GN;

namespace Model
{
	public class HICurrentActiveProgramPipe : HIPlatformInstrumentPipe<GNCurrentActiveProgram>
	{
		public override string[] ModelProperties => new[] { nameof(HearingInstrument.SelectedProgramIndex) };

		public override async void ValueChanged(GNCurrentActiveProgram property, HearingInstrument instrument)
		{
			instrument.OngoingProgramChange = true;
			instrument.SelectedProgramIndex = (ProgramIndex)property.GetProgramIndexSelector();
			// Being async void, this method hands control back to its caller once the delay
			// starts, so the flag is still true for those 10 ms.
			await Task.Delay(10); // HACK: give events a chance to propagate
			instrument.OngoingProgramChange = false;
		}

		public override async Task ApplyValue(GNCurrentActiveProgram property, HearingInstrument instrument)
		{
			instrument.OngoingProgramChange = true;
			byte selectedProgram = (byte)instrument.SelectedProgramIndex; // 0: program1, 1: program2, 2: program3, 3: program4, 10: SmartSound on/off
			// The write is skipped when the device already reports the same program.
			if (selectedProgram != property.GetCurrentActiveProgram())
				await property.SetCurrentActiveProgram(selectedProgram);
			await Task.Delay(10); // HACK: give events a chance to propagate
			instrument.OngoingProgramChange = false;
		}
	}
}
