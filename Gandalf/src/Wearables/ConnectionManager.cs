namespace Gandalf.Wearables
{
    /// <summary>
    /// The link that carries messages to the watch; each platform's device manager creates its own.
    /// </summary>
    public abstract class ConnectionManager
    {
        public abstract void SubmitMessage(Message message, MessageType messageType);
    }
}
