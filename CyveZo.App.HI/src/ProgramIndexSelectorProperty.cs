/*
 * Wraps a one-byte program index. Reading takes the first data byte, writing sends a single byte
 * between trace entries, and ToString maps the byte to a label from a 16-entry table.
 */
using System.Threading.Tasks;

using CyveZo.App.Common;
using CyveZo.App.HI.Platform;
using CyveZo.App.Tracing;

namespace CyveZo.App.HI
{
    /// <summary>
    /// Property for program index selector
    /// </summary>
    public class ProgramIndexSelectorProperty : PlatformProperty
    {
        private readonly ITracer _tracer;
        public ProgramIndexSelectorProperty()
        {
            // The constructor blocks until the tracer singleton is resolved, so construction
            // stalls while that lookup is pending.
            var tracerTask = Singleton.Get<ITracer>();
            tracerTask.Wait();
            _tracer = tracerTask.Result;
        }

        public byte GetProgramIndexSelector()
        {
            // Missing or empty data reads as 0, which ToString shows with the first label.
            if (Data != null && Data.Length > 0)
                return Data[0];
            else
                return 0x00;
        }

        public override string ToString()
        {
            string[] names =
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
                    "BTB",
                    "NotUsedA",
                    "NotUsedB",
                    "NotUsedC",
                    "NotUsedD",
                    "AutoPhone_BTB"
                };

            string name = "Unknown";
            byte psel = GetProgramIndexSelector();
            // Values of 16 and above fall back to "Unknown". For example, 5 gives "5 - AutoPhone"
            // and 20 gives "20 - Unknown".
            if (psel < names.Length)
                name = names[psel];

            return psel.ToString() + " - " + name;
        }

        public async Task SetProgramIndexSelector(byte programIndex)
        {
            var operationName = "ProgramIndexSelectorProperty.SetProgramIndexSelector";
            this._tracer.Log("ProgramChange", $"{operationName} start");
            this._tracer.Log("ProgramChangeHearingInstrument1", $"{operationName} start");
            this._tracer.Log("ProgramChangeHearingInstrument2", $"{operationName} start");
            // The "RFU/DFU" category gets only a start entry, while the other three get both start
            // and end.
            this._tracer.Log("RFU/DFU", $"{operationName} start");
            // End entries are logged only after Write completes, so if it throws, no end entries
            // are written.
            await this.Write(new byte[] { programIndex });
            this._tracer.Log("ProgramChange", $"{operationName} end");
            this._tracer.Log("ProgramChangeHearingInstrument1", $"{operationName} end");
            this._tracer.Log("ProgramChangeHearingInstrument2", $"{operationName} end");
        }
    }
}
