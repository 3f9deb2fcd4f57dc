namespace Gandalf.ViewModels.EntryFlow.Elements
{
    /// <summary>
    /// The kind of message a scanning event carries.
    /// </summary>
    public enum MessageEventType
    {
    }
}
