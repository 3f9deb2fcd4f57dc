/*
 * Implements the ROS notification checker contract for Android: every lookup overload completes at
 * once with a null result, and both pending-clear overloads hand off to the notification channel
 * helper's ROS cancellation.
 */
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
        /// <summary>
        /// Task.FromResult completes synchronously, so awaiting callers get null with no delay and
        /// must handle the absence of a notification.
        /// </summary>
        public Task<RosRemoteNotificationInfo> GetFirstPendingRosRemoteNotificationInfo()
        {
            return Task.FromResult<RosRemoteNotificationInfo>(null);
        }

        /// <summary>
        /// The cutoff time is never read, so the result is null for any date passed in.
        /// </summary>
        public Task<RosRemoteNotificationInfo> GetFirstPendingRosRemoteNotificationInfo(DateTime afterUtcDateTime)
        {
            return Task.FromResult<RosRemoteNotificationInfo>(null);
        }

        /// <summary>
        /// The notification type is not used, so null comes back for every type.
        /// </summary>
        public Task<RosRemoteNotificationInfo> GetFirstPendingRosRemoteNotificationInfo(RosRemoteNotificationType rosRemoteNotificationType)
        {
            return Task.FromResult<RosRemoteNotificationInfo>(null);
        }

        public Task<RosRemoteNotificationInfo> GetFirstPendingRosRemoteNotificationInfo(RosRemoteNotificationType rosRemoteNotificationType, DateTime afterUtcDateTime)
        {
            return Task.FromResult<RosRemoteNotificationInfo>(null);
        }

        public void ClearPendingRosNotifications()
        {
            // Cancellation goes through the shared helper, so what counts as a ROS notification is
            // decided there, not here.
            NotificationChannelHelper.CancelRosNotifications();
        }

        public void ClearPendingRosNotifications(RosRemoteNotificationType rosRemoteNotificationType)
        {
            // The type is ignored; all ROS notifications are cancelled.
            NotificationChannelHelper.CancelRosNotifications();
        }

        public Task<RosRemoteNotificationInfo> GetFirstTappedRosRemoteNotificationInfo()
        {
            return Task.FromResult<RosRemoteNotificationInfo>(null);
        }

        /// <summary>
        /// Tapped lookups also return null regardless of type, so callers are never told of a
        /// tapped notification.
        /// </summary>
        public Task<RosRemoteNotificationInfo> GetFirstTappedRosRemoteNotificationInfo(RosRemoteNotificationType rosRemoteNotificationType)
        {
            return Task.FromResult<RosRemoteNotificationInfo>(null);
        }

        public void ClearTappedNotifications()
        {
        }

        public Task<RosRemoteNotificationInfo> GetFirstUnhandledRosRemoteNotificationInfo()
        {
            return Task.FromResult<RosRemoteNotificationInfo>(null);
        }

        /// <summary>
        /// Returns null for any type, in line with ClearUnhandledNotifications below doing no work.
        /// </summary>
        public Task<RosRemoteNotificationInfo> GetFirstUnhandledRosRemoteNotificationInfo(RosRemoteNotificationType rosRemoteNotificationType)
        {
            return Task.FromResult<RosRemoteNotificationInfo>(null);
        }

        public void ClearUnhandledNotifications()
        {
        }
    }
}
