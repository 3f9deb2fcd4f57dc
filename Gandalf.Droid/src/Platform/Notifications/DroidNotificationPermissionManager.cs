/*
 * Android variant of the notification permission manager, which adds nothing and hands the
 * persistence manager to the shared base class.
 */
using Gandalf.Managers;
using Gandalf.Managers.NotificationPermission.Implementation;

using MvvmCross.Platform;

namespace Gandalf.Droid.Platform.Notifications
{
    public class DroidNotificationPermissionManager : NotificationPermissionManager
    {
        public DroidNotificationPermissionManager(global::Persistence.IPersistenceManager persistenceManager) : base(persistenceManager)
        {

        }
    }
}
