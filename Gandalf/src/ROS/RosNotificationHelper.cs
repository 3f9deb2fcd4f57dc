using Common.Logging;
using Gandalf.Classes;
using Gandalf.ROS.RFU;
using Gandalf.ROS.UpdatesAndRequests;
using Gandalf.ViewModels;
using Gandalf.ViewModels.FittingRating;
using MvvmCross.Platform;

namespace Gandalf.ROS
{
    /// <summary>
    /// Handles a remote (support-request) notification: the push badge of its kind is counted up,
    /// and a notification that opened the app shows the screen of its kind. One that came while
    /// the app was in the background reloads the open updates list when the app is back.
    /// </summary>
    public static class RosNotificationHelper
    {
        private static readonly ILogger logger = LogProvider.LogManager.GetLogger(typeof(RosNotificationHelper));

        /// <summary>
        /// The id the OS notification is posted under; NotificationChannelHelper.CancelRosNotifications
        /// cancels the same id.
        /// </summary>
        public const int ROSNotificationId = 2131231319;

        private static bool receivedWhileInactive;

        /// <param name="reporter">Read once: false when the notification was tapped and so opened the app.</param>
        /// <param name="action">The action of the tapped notification, if any (a RosRemoteActionType name).</param>
        /// <param name="isApplicationActive">False when the app is in the background.</param>
        public static void HandleNotification(IApplicationStateReporter reporter, RosRemoteNotificationInfo info, string action, bool isApplicationActive)
        {
            if (info == null || info.NotificationType == RosRemoteNotificationType.NotSupported)
            {
                return;
            }

            logger.Trace("HandleNotification {0}, action {1}, active {2}", info.NotificationType, action, isApplicationActive);
            if (!isApplicationActive)
            {
                CountUp(info.NotificationType);
                receivedWhileInactive = true;
                return;
            }

            // A tapped notification was counted when it came.
            if (reporter != null && !reporter.IsApplicationActive)
            {
                Show(info.NotificationType, action);
            }
            else
            {
                CountUp(info.NotificationType);
                ReloadUpdatesList();
            }
        }

        /// <summary>
        /// Called on every activity resume.
        /// </summary>
        public static void HandleAppActivated()
        {
            if (receivedWhileInactive)
            {
                receivedWhileInactive = false;
                ReloadUpdatesList();
            }
        }

        private static void CountUp(RosRemoteNotificationType type)
        {
            string key;
            switch (type)
            {
                case RosRemoteNotificationType.RFU:
                    key = DemoModeHelper.IsInDemoMode ? BadgeManager.RfuPushDemoCountKey : BadgeManager.RfuPushCountKey;
                    break;
                case RosRemoteNotificationType.RFTRating:
                case RosRemoteNotificationType.RFTRatingReminder:
                case RosRemoteNotificationType.RFTRatingFinal:
                    key = DemoModeHelper.IsInDemoMode ? BadgeManager.RftRatingDemoCountKey : BadgeManager.RftRatingPushCountKey;
                    break;
                default:
                    key = BadgeManager.RftPushCountKey;
                    break;
            }

            var badgeManager = Mvx.GetSingleton<IBadgeManager>();
            badgeManager.SetCount(badgeManager.GetTotal(key) + 1, key);
            badgeManager.Save();
        }

        private static void Show(RosRemoteNotificationType type, string action)
        {
            switch (type)
            {
                case RosRemoteNotificationType.RFU:
                    NavigationHelper.ShowViewModel<RfuLaunchViewModel>();
                    break;
                case RosRemoteNotificationType.RFTRating:
                case RosRemoteNotificationType.RFTRatingReminder:
                case RosRemoteNotificationType.RFTRatingFinal:
                    // "rate later" leaves the badge for the menu
                    if (action != RosRemoteActionType.Later.ToString())
                    {
                        NavigationHelper.ShowViewModel<FittingRatingParentViewModel>(new FittingRatingParentViewModel.Source { Caller = "Notification" });
                    }
                    break;
                default:
                    NavigationHelper.ShowViewModel<UpdatesAndRequestsViewModel>();
                    break;
            }
        }

        private static void ReloadUpdatesList()
        {
            var list = RfxFlowManager.RfxListViewModel;
            if (list != null)
            {
                list.LoadDataAsync().ContinueWith(t => logger.Error(t.Exception, "Reloading the updates list failed"),
                    System.Threading.Tasks.TaskContinuationOptions.OnlyOnFaulted);
            }
        }
    }
}
