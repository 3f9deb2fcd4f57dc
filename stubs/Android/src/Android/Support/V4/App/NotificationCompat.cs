// Stand-in for the Android support library (not served): Android.Support.V4.App.NotificationCompat, builds notifications.
using Android.App;
using Android.Content;
using Android.Graphics;

namespace Android.Support.V4.App
{
    public class NotificationCompat : Java.Lang.Object
    {
        public const string CategoryEvent = "event";
        public const int PriorityLow = -1;
        public const int PriorityHigh = 1;
        public const int PriorityMax = 2;

        /// <summary>
        /// Builds a platform notification; each call returns the builder.
        /// </summary>
        public class Builder : Java.Lang.Object
        {
            private readonly Notification.Builder _builder;

            public Builder(Context context, string channelId)
            {
                _builder = new Notification.Builder(context, channelId);
            }

            public Builder SetChannelId(string channelId) => With(_builder.SetChannelId(channelId));

            public Builder SetContentTitle(string title) => With(_builder.SetContentTitle(title));

            public Builder SetContentText(string text) => With(_builder.SetContentText(text));

            public Builder SetSubText(string text) => With(_builder.SetSubText(text));

            public Builder SetSmallIcon(int icon) => With(_builder.SetSmallIcon(icon));

            public Builder SetLargeIcon(Bitmap icon) => With(_builder.SetLargeIcon(icon));

            public Builder SetColor(int argb) => With(_builder.SetColor(argb));

            public Builder SetCategory(string category) => With(_builder.SetCategory(category));

            public Builder SetPriority(int priority) => With(_builder.SetPriority(priority));

            public Builder SetOngoing(bool ongoing) => With(_builder.SetOngoing(ongoing));

            public Builder SetAutoCancel(bool autoCancel) => With(_builder.SetAutoCancel(autoCancel));

            public Builder SetWhen(long when) => With(_builder.SetWhen(when));

            public Builder SetSound(Net.Uri sound) => With(_builder.SetSound(sound));

            public Builder SetContentIntent(PendingIntent intent) => With(_builder.SetContentIntent(intent));

            public Builder SetStyle(Style style) => With(_builder.SetStyle(style));

            public Builder AddAction(int icon, string title, PendingIntent intent) => With(_builder.AddAction(icon, title, intent));

            public Notification Build() => _builder.Build();

            private Builder With(Notification.Builder _) => this;
        }

        public abstract class Style : Java.Lang.Object
        {
        }

        public class BigTextStyle : Style
        {
            public string BigContentTitle { get; private set; }

            public string Text { get; private set; }

            public BigTextStyle BigText(string text)
            {
                Text = text;
                return this;
            }

            public BigTextStyle SetBigContentTitle(string title)
            {
                BigContentTitle = title;
                return this;
            }
        }
    }
}
