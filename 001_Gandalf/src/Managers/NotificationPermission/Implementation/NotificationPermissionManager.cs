using System.Threading.Tasks;
using Gandalf.ViewModels.OpenTok;
using Plugin.Battery.Abstractions;
using Plugin.Permissions.Abstractions;

namespace Gandalf.Managers.NotificationPermission.Implementation
{
    /// <summary>
    /// Default that reports notifications as enabled and never shows a dialog or grants a request.
    /// Platforms override it.
    /// </summary>
    public class NotificationPermissionManager : INotificationPermissionManager
    {
        public virtual Task<bool> CheckNotificationSettingsStatus()
        {
            return Task.FromResult(true);
        }

        public virtual Task<bool> ShowTurnOnNotificationsDialog()
        {
            return Task.FromResult(false);
        }

        public virtual Task<bool> RequestAuthentication()
        {
            return Task.FromResult(false);
        }
    }
}
