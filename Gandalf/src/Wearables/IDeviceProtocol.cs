namespace Gandalf.Wearables
{
    /// <summary>
    /// Makes the messages exchanged with the watch.
    /// </summary>
    public interface IDeviceProtocol
    {
        Message CreateMessage();

        /// <summary>
        /// A message holding one value, nested under the raw keys of the path, outermost first.
        /// </summary>
        Message CreateMessage(string[] rawKeyPath, object value);
    }
}
