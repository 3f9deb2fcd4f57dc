/*
 * Declares lookups of the first pending or unhandled remote notification, optionally filtered, and
 * clearing of them.
 */
using System;
using System.Threading.Tasks;
using Gandalf.ROS;

namespace Gandalf.Managers
{
    public interface IRosNotificationChecker
    {
        /// <summary>
        /// The pending overloads narrow the search four ways: no filter, by type, after a UTC
        /// instant, or by type and time together.
        /// </summary>
        Task<RosRemoteNotificationInfo> GetFirstPendingRosRemoteNotificationInfo();
        Task<RosRemoteNotificationInfo> GetFirstPendingRosRemoteNotificationInfo(RosRemoteNotificationType rosRemoteNotificationType);
        Task<RosRemoteNotificationInfo> GetFirstPendingRosRemoteNotificationInfo(DateTime afterUtcDateTime);
        Task<RosRemoteNotificationInfo> GetFirstPendingRosRemoteNotificationInfo(RosRemoteNotificationType rosRemoteNotificationType, DateTime afterUtcDateTime);
        void ClearPendingRosNotifications();
        void ClearPendingRosNotifications(RosRemoteNotificationType rosRemoteNotificationType);

        /// <summary>
        /// Unhandled lookups can filter by type but not by time, and are cleared by their own
        /// method.
        /// </summary>
        Task<RosRemoteNotificationInfo> GetFirstUnhandledRosRemoteNotificationInfo();
        Task<RosRemoteNotificationInfo> GetFirstUnhandledRosRemoteNotificationInfo(RosRemoteNotificationType rosRemoteNotificationType);
        void ClearUnhandledNotifications();
    }
}
