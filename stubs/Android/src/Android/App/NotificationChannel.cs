// Stand-in for Mono.Android (not served): Android.App.NotificationChannel, a kind of notifications the user can silence.
using Android.Media;

namespace Android.App
{
    public class NotificationChannel : Java.Lang.Object
    {
        public NotificationChannel(string id, string name, NotificationImportance importance)
        {
            Id = id;
            Name = name;
            Importance = importance;
        }

        public string Id { get; }

        public string Name { get; set; }

        public NotificationImportance Importance { get; set; }

        public string Description { get; set; }

        /// <summary>
        /// Null until SetSound here; Android starts a channel with the default notification sound.
        /// </summary>
        public Net.Uri Sound { get; private set; }

        public AudioAttributes AudioAttributes { get; private set; }

        public void SetSound(Net.Uri sound, AudioAttributes audioAttributes)
        {
            Sound = sound;
            AudioAttributes = audioAttributes;
        }
    }
}
