using System;
using System.Threading.Tasks;
using Gandalf.Droid.Platform.Notifications;
using Gandalf.Managers;
using Gandalf.ROS;

namespace Gandalf.Droid.Platform
{
    /// <summary>
    /// Lookups return no notification info on this platform. Clearing pending notifications cancels
    /// all ROS notifications whatever the type, and clearing tapped or unhandled ones does nothing.
    /// </summary>
    public class DroidRosNotificationChecker : IRosNotificationChecker
    {
        public Task<RosRemoteNotificationInfo> GetFirstPendingRosRemoteNotificationInfo()
        {
            return null;
        }

        public Task<RosRemoteNotificationInfo> GetFirstPendingRosRemoteNotificationInfo(DateTime afterUtcDateTime)
        {
            return null;
        }

        public Task<RosRemoteNotificationInfo> GetFirstPendingRosRemoteNotificationInfo(RosRemoteNotificationType rosRemoteNotificationType)
        {
            return null;
        }

        public Task<RosRemoteNotificationInfo> GetFirstPendingRosRemoteNotificationInfo(RosRemoteNotificationType rosRemoteNotificationType, DateTime afterUtcDateTime)
        {
            return null;
        }

        public void ClearPendingRosNotifications()
        {
            NotificationChannelHelper.CancelRosNotifications();
        }

        public void ClearPendingRosNotifications(RosRemoteNotificationType rosRemoteNotificationType)
        {
            // The type is ignored; all ROS notifications are cancelled.
            NotificationChannelHelper.CancelRosNotifications();
        }

        public Task<RosRemoteNotificationInfo> GetFirstTappedRosRemoteNotificationInfo()
        {
            return null;
        }

        public Task<RosRemoteNotificationInfo> GetFirstTappedRosRemoteNotificationInfo(RosRemoteNotificationType rosRemoteNotificationType)
        {
            return null;
        }

        public void ClearTappedNotifications()
        {
        }

        public Task<RosRemoteNotificationInfo> GetFirstUnhandledRosRemoteNotificationInfo()
        {
            return null;
        }

        public Task<RosRemoteNotificationInfo> GetFirstUnhandledRosRemoteNotificationInfo(RosRemoteNotificationType rosRemoteNotificationType)
        {
            return null;
        }

        public void ClearUnhandledNotifications()
        {
        }
    }
}
