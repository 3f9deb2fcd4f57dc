/*
 * Declares a settable flag recording whether a rule has already executed.
 */
namespace Gandalf.Managers.StartupManager.Rules
{
    public interface IExecuteOnce
    {
        bool IsExecuted { get; set; }
    }
}
