/*
 * Supplies the Android implementation of the notification-creation interface, capturing the
 * application context when it is constructed.
 */
using Android.App;
using Android.Content;
using Gandalf.Managers.NotificationPermission;
using Xamarin.Essentials;
using Android.Support.V4.App;

namespace Gandalf.Droid.Platform.Notifications
{
    public class DroidNotificationCreationManager : INotificationCreationManager
    {
        private Context context;

        public DroidNotificationCreationManager()
        {
            // The application context outlives any activity, so keeping it in a field holds no
            // activity alive.
            context = global::Android.App.Application.Context;
        }

        void INotificationCreationManager.CreateSimpleNotification (string title, string body, string notificationId)
        {
          
        }
    }
}
