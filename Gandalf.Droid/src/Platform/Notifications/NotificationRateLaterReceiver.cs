using System;
using Android.App;
using Android.Content;
using FFImageLoading;
using Gandalf.ROS;
using Gandalf.ViewModels.FittingRating;
using Common.Logging;
using MvvmCross.Platform;

namespace Gandalf.Droid.Platform.Notifications
{
    /// <summary>
    /// Dismisses the pending fitting rating notification, then asks the repository to remind later;
    /// the intent action is read but not used.
    /// </summary>
    [BroadcastReceiver (Enabled = true)]
    public class NotificationRateLaterReceiver : BroadcastReceiver
    {
        public override void OnReceive (Context context, Intent intent)
        {
            // clean the pending notification.
            NotificationManager notificationManager = NotificationManager.FromContext (context);
            // The rating notification that carries this action is posted under the ROS id.
            notificationManager.Cancel (RosNotificationHelper.ROSNotificationId);
            notificationManager.Dispose ();

            var action = intent.Action;

            // stop the cycle.
            Mvx.GetSingleton<IFittingRatingRepository> ().RemindAnotherTime ();
        }
    }
}
