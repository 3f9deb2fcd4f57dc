/*
 * Exposes the selected program as the first byte of the property's last read data and writes a new
 * selection as a one-byte value. ToString turns the index into a label from a fixed table.
 * SetProgramIndexSelector wraps the inherited Write in tracer start and end entries. The
 * constructor blocks until the ITracer singleton task completes.
 */
using Common;
using CyveZo.App.Tracing;
using System;
using System.Threading.Tasks;

namespace BLE.HI
{
    /// <summary>
    ///  InstrumentSetting of the hearing instrument.
    /// </summary>
    public class ProgramIndexSelectorProperty : PlatformProperty
    {
        private readonly ITracer _tracer;

        public ProgramIndexSelectorProperty()
        {
            var tracerTask = Common.Singleton.Get<ITracer>();
            tracerTask.Wait();
            _tracer = tracerTask.Result;
        }

        /// <returns>
        /// The index of the selected program, or 0 if no data has been read.
        /// </returns>
        public byte GetProgramIndexSelector()
        {
            // When nothing has been read, or the data is empty, the result is 0, the same index
            // ToString shows as P1.
            if (Data != null && Data.Length > 0)
                return Data[0];
            return 0;
        }

        public override string ToString()
        {
            string[] programNames = new string[]
            {
                "P1",
                "P2",
                "P3",
                "P4",
                "N/A",
                "AutoPhone",
                "SASA",
                "SASB",
                "SASC",
                "iPhone",
                "BTB"
            };
            string programName = "Unknown";
            byte programIndex = GetProgramIndexSelector();
            // Index 5 gives "5 - AutoPhone"; any index from 11 up is past the table, so 12, for
            // example, gives "12 - Unknown".
            if (programIndex < programNames.Length)
                programName = programNames[programIndex];

            return programIndex.ToString() + " - " + programName;
        }

        public async Task SetProgramIndexSelector(byte programIndex)
        {
            const string operationName = "ProgramIndexSelectorProperty.SetProgramIndexSelector";
            _tracer.Log("ProgramChange", operationName + " start");
            _tracer.Log("ProgramChangeHearingInstrument1", operationName + " start");
            _tracer.Log("ProgramChangeHearingInstrument2", operationName + " start");
            _tracer.Log("RFU/DFU", operationName + " start");
            // Write sends this through the platform's operation queue when the platform uses one,
            // then raises OnPropertyWritten.
            await Write(new byte[]{programIndex});
            _tracer.Log("ProgramChange", operationName + " end");
            _tracer.Log("ProgramChangeHearingInstrument1", operationName + " end");
            _tracer.Log("ProgramChangeHearingInstrument2", operationName + " end");
        }

    }
}
