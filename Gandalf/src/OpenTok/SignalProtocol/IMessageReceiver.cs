/*
 * Declares a receiver bound to one data channel and a settable central, with events and hooks for
 * incoming messages and confirmed sends.
 */
namespace Gandalf.OpenTok.SignalProtocol
{
    public delegate void MessageReceiverData(string message);
    public delegate void MessageSentData(string message);

    public interface IMessageReceiver
    {
        IMessageCentral Central { get; set; }
        void MessageReceived(string message);
        event MessageReceiverData OnMessageReceived;

        event MessageSentData OnMessageSent;

        void Send(string data);
        void MesseageSuccessfullySent(string message);

        DataChannel DataChannel { get; }
    }
}
