/*
 * Declares a shortcut's recorded phrase and its suggested phrase.
 */
namespace Gandalf.Managers.AIAssistantManager
{
    public interface IAIShortcut
    {
        string Phrase { get; }
        string SuggestedPhrase { get; }
    }
}
