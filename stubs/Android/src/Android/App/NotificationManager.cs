// Stand-in for Mono.Android (not served): Android.App.NotificationManager, the notifications the app shows.
using System.Collections.Generic;
using Android.Content;

namespace Android.App
{
    /// <summary>
    /// Keeps the app's channels and the notifications it shows, by id, until cancelled.
    /// </summary>
    public class NotificationManager : Java.Lang.Object
    {
        private readonly Dictionary<string, NotificationChannel> _channels = new Dictionary<string, NotificationChannel>();
        private readonly Dictionary<int, Notification> _active = new Dictionary<int, Notification>();

        internal NotificationManager()
        {
        }

        /// <summary>
        /// The notifications shown now, by id.
        /// </summary>
        public IReadOnlyDictionary<int, Notification> ActiveNotifications
        {
            get
            {
                lock (_active)
                {
                    return new Dictionary<int, Notification>(_active);
                }
            }
        }

        public static NotificationManager FromContext(Context context) =>
            (NotificationManager)context.GetSystemService(Context.NotificationService);

        public void CreateNotificationChannel(NotificationChannel channel)
        {
            lock (_channels)
            {
                _channels[channel.Id] = channel;
            }
        }

        public NotificationChannel GetNotificationChannel(string channelId)
        {
            lock (_channels)
            {
                return _channels.TryGetValue(channelId, out var channel) ? channel : null;
            }
        }

        /// <summary>
        /// A notification with a full-screen intent opens its screen, as on a phone whose screen
        /// is off (an incoming call).
        /// </summary>
        public void Notify(int id, Notification notification)
        {
            lock (_active)
            {
                _active[id] = notification;
            }

            notification.FullScreenIntent?.Send();
        }

        public void Cancel(int id)
        {
            lock (_active)
            {
                _active.Remove(id);
            }
        }

        public void CancelAll()
        {
            lock (_active)
            {
                _active.Clear();
            }
        }
    }
}
