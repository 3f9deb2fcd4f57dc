/*
 * Declares support, enablement and authorization of the voice assistant, and a three-level answer
 * to whether a command can run.
 */
using System;
using System.Threading.Tasks;

namespace Gandalf.Managers.AIAssistantManager
{
    public enum CanExecuteResult
    {
        Ignore = 0,
        Later = 1,
        Now = 2
    }

    public interface IAIAssistantManager
    {
        bool IsSupported { get; }
        bool IsEnabled { get; }

        Task<bool> RequestAuthorization();

        event EventHandler AuthorizationChanged;
    }
}
