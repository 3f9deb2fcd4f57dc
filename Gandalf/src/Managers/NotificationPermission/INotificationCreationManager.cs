/*
 * Declares posting a simple notification with title, body and identifier.
 */
namespace Gandalf.Managers.NotificationPermission
{
    public interface INotificationCreationManager
    {
        void CreateSimpleNotification(string title, string body, string notificationId);
    }
}
