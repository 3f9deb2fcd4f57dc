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

        /// <summary>
        /// Whether the user has allowed or denied notifications, so there is nothing left to ask.
        /// </summary>
        Task<bool> PermissionIsDecided();

        /// <summary>
        /// Kept across starts: the entry flow asks for the permission only once.
        /// </summary>
        bool DidPromptForPreNotificationPermissionDuringEntryFlow { get; set; }
    }
}
