/*
 * Signal carrying free chat text; its sender and creation timestamp come from BaseSignal.
 */
namespace Gandalf.OpenTok.SignalProtocol
{
    /// <summary>
    /// Chat Message
    /// </summary>
    public class ChatMessage : BaseSignal
    {
        public string Message { get; set; }

        public ChatMessage(string senderName, string message)
            : base(senderName)
        {
            this.Message = message;
        }
    }
}
