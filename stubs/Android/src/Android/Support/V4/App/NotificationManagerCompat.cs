// Stand-in for the Android support library (not served): Android.Support.V4.App.NotificationManagerCompat, the app's notification manager.
using Android.App;
using Android.Content;

namespace Android.Support.V4.App
{
    public sealed class NotificationManagerCompat : Java.Lang.Object
    {
        private readonly NotificationManager _manager;

        private NotificationManagerCompat(NotificationManager manager)
        {
            _manager = manager;
        }

        public static NotificationManagerCompat From(Context context) => new NotificationManagerCompat(NotificationManager.FromContext(context));

        public void Notify(int id, Notification notification) => _manager.Notify(id, notification);

        public void Cancel(int id) => _manager.Cancel(id);
    }
}
