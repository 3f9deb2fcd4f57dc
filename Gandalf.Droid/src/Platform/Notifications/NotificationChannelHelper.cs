/*
 * Creates the app's Android notification channels and cancels posted notifications. Both
 * CreateGnChannel overloads act only on API 26 and above. On those versions they attach the custom
 * sound through AddSound when sounds are enabled in config. They create the channel only if
 * Android has no channel with that id yet, so calling them again at startup changes nothing.
 * CancelNotification gets a NotificationManager from the application context, so it needs no
 * activity.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Media;
using Android.OS;
using Android.Support.Design.Widget;
using Android.Widget;
using System;
using Android.Runtime;
using FFImageLoading;
using Android.Net;
using AudioAttributes = Android.Media.AudioAttributes;
using Stream = Android.Media.Stream;
using MvvmCross.Platform;
using Resources;

namespace Gandalf.Droid.Platform.Notifications
{
    public static class NotificationChannelHelper
    {
        public const string DefaultChanelId = "defaultGNChannel";
        public const string GNVoipChanelId = "voipGNChannel";

        public static void CreateGnChannel(this NotificationManager notificationManager, Context context)
        {
            if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
            {
                // Creation is skipped when the id already exists, so a changed name, importance or
                // sound here does not reach devices where this channel was created before.
                var channel = new NotificationChannel(DefaultChanelId, Strings.TabBarPersonalTitle, NotificationImportance.Default);
                AddSound(context, channel);

                if (notificationManager.GetNotificationChannel(DefaultChanelId) == null)
                    notificationManager.CreateNotificationChannel(channel);
            }
        }

        /// <summary>
        /// For callers that build their own channel. The channel's own Id decides whether it
        /// already exists, and AddSound still overrides its sound when sounds are enabled.
        /// </summary>
        public static void CreateGnChannel(this NotificationManager notificationManager, Context context, NotificationChannel channel)
        {
            if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
            {
                AddSound(context, channel);
                if (notificationManager.GetNotificationChannel(channel.Id) == null)
                    notificationManager.CreateNotificationChannel(channel);
            }
        }

        private static void AddSound(Context context, NotificationChannel channel)
        {
            // The config flag is compared as the exact string "1". Any other value, including
            // null, leaves the channel with the system default sound.
            if (CommonConfig.SoundsEnabled == "1")
            {
                var uri = Android.Net.Uri.Parse("android.resource://" +
                                        context.PackageName + "/raw/notification");
                var audioAttributes = new AudioAttributes.Builder().SetUsage(AudioUsageKind.Media)
                                                                        .SetLegacyStreamType(Stream.Notification).Build();
                channel.SetSound(uri, audioAttributes);
            }
        }

        public static void CancelRosNotifications()
        {
            // The same id the support-request notification is posted under, in
            // NotificationFirebaseListenerService.
            CancelNotification(Gandalf.ROS.RosNotificationHelper.ROSNotificationId);
        }

        /// <summary>
        /// Works from the application context on each call. Cancelling an id with nothing posted
        /// has no effect.
        /// </summary>
        public static void CancelNotification(int notificationId)
        {
            var notificationManager = NotificationManager.FromContext(Application.Context);
            notificationManager.Cancel(notificationId);
            notificationManager.Dispose();
        }
    }
}
