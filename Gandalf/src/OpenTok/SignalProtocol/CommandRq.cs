using System;
using Newtonsoft.Json;

namespace Gandalf.OpenTok.SignalProtocol
{
    /// <summary>
    /// Command request signal;
    /// </summary>
    public class CommandRq : BaseSignal
    {
        /// <summary>
        /// Each request gets a new Guid so that a CommandRs carrying the same RqId can be matched
        /// to it.
        /// </summary>
        public Guid RqId { get; private set; }

        public CommandType InstructionID { get; private set; }

        public CommandRq(string senderName, CommandType instructionID)
            : base(senderName)
        {
            this.InstructionID = instructionID;
            //create a new  guid for a command request
            RqId = Guid.NewGuid();
        }

        /// <summary>
        /// Method to overwrite the crurrent RqID
        /// </summary>
        public void OverWriteRqId(Guid newGuid)
        {
            this.RqId = newGuid;
        }

    }
}
