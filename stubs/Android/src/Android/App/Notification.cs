// Stand-in for Mono.Android (not served): Android.App.Notification, something the app tells the user outside its screens.
using System.Collections.Generic;
using Android.Content;
using Android.Graphics;

namespace Android.App
{
    /// <summary>
    /// Holds what its builder was given.
    /// </summary>
    public class Notification : Java.Lang.Object
    {
        public string ChannelId { get; internal set; }

        /// <summary>
        /// Android keeps title, text and subtext in the notification's extras, and ongoing and
        /// auto-cancel as bits of its flags; here each is a property of its own.
        /// </summary>
        public string ContentTitle { get; internal set; }

        public string ContentText { get; internal set; }

        public string SubText { get; internal set; }

        public int SmallIcon { get; internal set; }

        public Bitmap LargeIcon { get; internal set; }

        public int Color { get; internal set; }

        public string Category { get; internal set; }

        public int Priority { get; internal set; }

        public bool Ongoing { get; internal set; }

        public bool AutoCancel { get; internal set; }

        public bool ShowWhen { get; internal set; }

        public bool UsesChronometer { get; internal set; }

        public long When { get; internal set; } = Java.Lang.JavaSystem.CurrentTimeMillis();

        public Net.Uri Sound { get; internal set; }

        public PendingIntent ContentIntent { get; internal set; }

        public PendingIntent FullScreenIntent { get; internal set; }

        public Java.Lang.Object Style { get; internal set; }

        public IList<Action> Actions { get; private set; } = new List<Action>();

        internal Notification Copy()
        {
            var copy = (Notification)MemberwiseClone();
            copy.Actions = new List<Action>(Actions);
            return copy;
        }

        /// <summary>
        /// A button of a notification.
        /// </summary>
        public class Action : Java.Lang.Object
        {
            public Action(int icon, string title, PendingIntent intent)
            {
                Icon = icon;
                Title = title;
                ActionIntent = intent;
            }

            public int Icon { get; }

            public string Title { get; }

            public PendingIntent ActionIntent { get; }

            public class Builder : Java.Lang.Object
            {
                private readonly Action _action;

                public Builder(int icon, string title, PendingIntent intent)
                {
                    _action = new Action(icon, title, intent);
                }

                public Builder(int icon, Text.ISpanned title, PendingIntent intent) : this(icon, title?.ToString(), intent)
                {
                }

                /// <summary>
                /// Each call returns the same Action object; Android's builder makes a new Action
                /// on each build.
                /// </summary>
                public Action Build() => _action;
            }
        }

        /// <summary>
        /// Collects a notification's parts; each call returns the builder.
        /// </summary>
        public class Builder : Java.Lang.Object
        {
            private Notification _notification = new Notification();

            public Builder(Context context, string channelId)
            {
                _notification.ChannelId = channelId;
            }

            public Builder SetChannelId(string channelId) => With(n => n.ChannelId = channelId);

            public Builder SetContentTitle(string title) => With(n => n.ContentTitle = title);

            public Builder SetContentText(string text) => With(n => n.ContentText = text);

            public Builder SetSubText(string text) => With(n => n.SubText = text);

            public Builder SetSmallIcon(int icon) => With(n => n.SmallIcon = icon);

            public Builder SetLargeIcon(Bitmap icon) => With(n => n.LargeIcon = icon);

            public Builder SetColor(int argb) => With(n => n.Color = argb);

            public Builder SetCategory(string category) => With(n => n.Category = category);

            public Builder SetPriority(int priority) => With(n => n.Priority = priority);

            public Builder SetOngoing(bool ongoing) => With(n => n.Ongoing = ongoing);

            public Builder SetAutoCancel(bool autoCancel) => With(n => n.AutoCancel = autoCancel);

            public Builder SetShowWhen(bool show) => With(n => n.ShowWhen = show);

            public Builder SetUsesChronometer(bool b) => With(n => n.UsesChronometer = b);

            public Builder SetWhen(long when) => With(n => n.When = when);

            public Builder SetSound(Net.Uri sound) => With(n => n.Sound = sound);

            public Builder SetContentIntent(PendingIntent intent) => With(n => n.ContentIntent = intent);

            /// <summary>
            /// highPriority is ignored here; Android sets the high-priority flag on the
            /// notification when it is true.
            /// </summary>
            public Builder SetFullScreenIntent(PendingIntent intent, bool highPriority) => With(n => n.FullScreenIntent = intent);

            public Builder SetStyle(Java.Lang.Object style) => With(n => n.Style = style);

            public Builder AddAction(Action action) => With(n => n.Actions.Add(action));

            public Builder AddAction(int icon, string title, PendingIntent intent) => AddAction(new Action(icon, title, intent));

            /// <summary>
            /// The notification as it stands; the builder goes on with a copy.
            /// </summary>
            public Notification Build()
            {
                var built = _notification;
                _notification = built.Copy();
                return built;
            }

            private Builder With(System.Action<Notification> set)
            {
                set(_notification);
                return this;
            }
        }
    }
}
