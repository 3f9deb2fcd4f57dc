using System;
using Newtonsoft.Json;

namespace Gandalf.OpenTok.SignalProtocol
{
    /// <summary>
    /// Response of command protocol;
    /// </summary>
    public class CommandRs : BaseSignal
    {
        /// <summary>
        /// CommandRs ID, equals the CommandRQ ID to identify 
        /// the command that caused this CommandRS
        /// </summary>
        public Guid RqId { get; set; }

        /// <summary>
        /// Command status code represents if the indicated command executed successfully.
        /// </summary>
        public CommandStatusCode StatusCode { get; set; }

        /// <summary>
        /// The rqId has to be the RqId of the CommandRq this response answers.
        /// </summary>
        public CommandRs(string senderName, Guid rqId, CommandStatusCode statusCode)
            : base(senderName)
        {
            RqId = rqId;
            StatusCode = statusCode;
        }

        /// <summary>
        /// Overwrite the current Rq Id.
        /// </summary>
        public void OverWriteRqId(Guid newGuid)
        {
            this.RqId = newGuid;
        }
    }
}
