/*
 * Immutable event argument types: one carries a ProgramTriggerSource, and the other carries a flag
 * named WriteToHearingInstrument. Both values are set only by their constructors.
 */
using System;

namespace Gandalf
{
    public class ProgramTriggerSourceEventArgs : EventArgs
    {
        public ProgramTriggerSource ProgramTriggerSource { get; }

        public ProgramTriggerSourceEventArgs(ProgramTriggerSource programTriggerSource)
        {
            ProgramTriggerSource = programTriggerSource;
        }
    }

    public class WriteToHearingInstrumentEventArgs : EventArgs
    {
        public bool WriteToHearingInstrument { get; private set; }

        public WriteToHearingInstrumentEventArgs(bool write)
        {
            WriteToHearingInstrument = write;
        }
    }
}
