/*
 * Handles a ROS notification that reaches the app as an Intent, such as a tap on the OS
 * notification posted by the Firebase listener. HandleIntent removes that posted notification,
 * parses the intent extras and forwards valid ones to RosNotificationHelper, with this object as
 * the state reporter.
 */
using System;

using Android.Content;
using Android.App;

using Gandalf.ROS;

namespace Gandalf.Droid.Platform.Notifications
{
    public class DroidROSIntentNotification : IApplicationStateReporter
    {
        static readonly global::Common.Logging.ILogger logger = global::Common.Logging.LogProvider.LogManager.GetLogger<DroidROSIntentNotification>();

        /// <summary>
        /// After a valid intent, IsApplicationActive reads false exactly once and then resets, so
        /// every later read returns true again.
        /// </summary>
        private bool _didReceiveIntentNotification = false;

        public void HandleIntent(Intent intent, Context context)
        {
            try
            {
                if (intent == null)
                {
                    return;
                }

                NotificationManager notificationManager = (NotificationManager)context.GetSystemService(Context.NotificationService);
                // Cancels by the shared ROS notification id, which is the same id used when the
                // listener service posts the notification.
                notificationManager.Cancel(RosNotificationHelper.ROSNotificationId);
                notificationManager.Dispose();

                AndroidRosRemoteNotificationInfo notificationInfo = AndroidRosRemoteNotificationInfo.Parse(intent.Extras);

                if (!notificationInfo.IsValid)
                {
                    return;
                }

                // Set before the helper call, so any IsApplicationActive read made during that
                // call returns false.
                _didReceiveIntentNotification = true;
                RosNotificationHelper.HandleNotification(this, notificationInfo, intent.Action, true);
            }
            catch (Exception ex)
            {
                logger.Error(ex, "DroidROSIntentNotification.HandleIntentNotification failed!");
            }
        }

        public bool IsApplicationActive
        {
            get
            {
                // The read consumes the flag: the first read after an intent returns false, and
                // the reset makes the next one true.
                bool result = (_didReceiveIntentNotification == false);
                _didReceiveIntentNotification = false;

                return result;
            }
        }
    }
}
