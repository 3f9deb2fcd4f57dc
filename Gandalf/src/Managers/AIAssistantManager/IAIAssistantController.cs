namespace Gandalf.Managers.AIAssistantManager
{
    /// <summary>
    /// Keeps the voice assistant informed about programs and mute, and passes its commands on; it
    /// works from its constructor, so nothing is called on it.
    /// </summary>
    public interface IAIAssistantController
    {
    }
}
