using System;
using System.Threading.Tasks;
using Gandalf.Managers.NotificationPermission;

namespace Gandalf.Managers.StartupManager.Rules
{
    /// <summary>
    /// Rule that requests notification authentication once when Gandalf started, this ensures that notifications
    /// are delivered even while the app is not running such as scheduled local consent dialogs.
    /// </summary>
    public class NotificationPermissionRule : IRuleAsync, IExecuteOnce
    {
        private readonly INotificationPermissionManager _notificationPermissionManager;

        public NotificationPermissionRule(INotificationPermissionManager notificationPermissionManager)
        {
            _notificationPermissionManager = notificationPermissionManager;
        }

        public bool ShowInDemoMode => false;

        public Task<bool> IsMatchAsync()
        {
            return Task.FromResult(true);
        }

        public async Task<bool> ExecuteAsync()
        {
            // Fixed 1.2-second pause before the system prompt, presumably to let startup UI
            // settle.
            await Task.Delay(1200);
            // Once IsExecuted is set, the prompt is requested once per process, not on every
            // startup pass.
            await _notificationPermissionManager.RequestAuthentication();

            return true;
        }

        // IExecuteOnce
        public bool IsExecuted { get; set; }
    }
}
