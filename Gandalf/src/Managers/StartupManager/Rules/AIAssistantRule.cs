/*
 * A startup rule that always matches, is allowed in demo mode and exposes an IsExecuted flag
 * through IExecuteOnce; executing it awaits the assistant manager's authorization request and then
 * reports success.
 */
using System.Threading.Tasks;
using Gandalf.Managers.AIAssistantManager;
using System;

namespace Gandalf.Managers.StartupManager.Rules
{
    public class AIAssistantRule : IRuleAsync, IExecuteOnce
    {
        private readonly IAIAssistantManager _aiAssistantManager;

        public AIAssistantRule(IAIAssistantManager aiAssistantManager)
        {
            _aiAssistantManager = aiAssistantManager ?? throw new ArgumentNullException(nameof(aiAssistantManager));
        }

        public bool ShowInDemoMode => true;

        public Task<bool> IsMatchAsync()
        {
            return Task.FromResult(true);
        }

        public async Task<bool> ExecuteAsync()
        {
            // Any exception from the request propagates out of ExecuteAsync, and true is returned
            // only after the request completes.
            await _aiAssistantManager.RequestAuthorization();
            return true;
        }

        public bool IsExecuted { get; set; }
    }
}
