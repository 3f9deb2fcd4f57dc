/*
 * Declares an executable command that reports whether it is stale or executed.
 */
namespace Gandalf.Managers.AIAssistantManager
{
    public interface IAIAssistantCommand
    {
        bool IsStale { get; }
        bool IsExecuted { get; }

        bool Execute();
    }
}
