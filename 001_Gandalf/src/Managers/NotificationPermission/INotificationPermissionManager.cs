using System.Threading.Tasks;

namespace Gandalf.Managers.NotificationPermission
{
    /// <summary>
    /// Each call returns whether notifications are allowed after it finishes.
    /// </summary>
    public interface INotificationPermissionManager
    {
        Task<bool> CheckNotificationSettingsStatus();
        Task<bool> ShowTurnOnNotificationsDialog();
        Task<bool> RequestAuthentication();
    }
}
