/*
 * Declares starting the startup rules, whether they are running, and fetching one rule by its
 * type.
 */
using System.Threading.Tasks;
using Gandalf.Managers.StartupManager.Rules;

namespace Gandalf.Managers
{
    public interface IStartupManager
    {
        Task Start();
        TRule GetRule<TRule>()
            where TRule : IRuleAsync;
        bool IsRunning { get; }
    }
}
