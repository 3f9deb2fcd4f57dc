/*
 * Posts and removes local notifications on Android through the NotificationManager system service.
 * SendLocalNotification builds a big-text notification on the default channel, picks the activity
 * a tap opens from the extras, wraps that intent in a PendingIntent and posts it. The identifier
 * enum, cast to int, serves as the notification id, which is the number DismissNotifications later
 * cancels. DismissAllNotifications clears every notification the app has posted.
 */
using System.Collections.Generic;
using System;
using Android.App;
using Android.Content;
using Android.Media;
using Android.Graphics;
using Android.OS;
using Gandalf.Classes;
using Gandalf.Droid.Platform.Notifications;
using Resources;
using Gandalf.Droid.Extensions;
using Android.Support.V4.App;
using Plugin.CurrentActivity;
using Gandalf.Droid.Areas.Personal.LiveSupport;

namespace Gandalf.Droid.Platform.LocalNotification
{
    public class DroidLocalNotification : ILocalNotification
    {
        private readonly Context _context = Application.Context;

        public void SendLocalNotification(string title, string subtitle, string body, LocalNotificationIdentifier identifier, bool playSound = true, Dictionary<string, string> extras = null, double? delay = null)
        {
            // Any non-null delay, even zero, throws before anything is built; only immediate
            // delivery is supported.
            if (delay != null)
            {
                throw new NotImplementedException("delay");
            }

            // The dark theme's brand colour is used whatever theme the device is in.
            Color notificationColor = SharedThemeManager.DarkTheme.Brand.ToDroidColor();            

            NotificationCompat.BigTextStyle bigTextStyle = new NotificationCompat.BigTextStyle().BigText(body);
            bigTextStyle.SetBigContentTitle(title);
            bigTextStyle.BigText(body);
            // Auto-cancel removes the notification once it is tapped, and the big-text style shows
            // the whole body when the notification is expanded.
            var builder = new NotificationCompat.Builder(_context, "defaultGNChannel")
              .SetContentTitle(title)
              .SetSubText(subtitle)
              .SetContentText(body)
              .SetAutoCancel(true)
              .SetColor((int) notificationColor)
              .SetSmallIcon(Resource.Mipmap.AppLogo)
              .SetStyle(bigTextStyle);
            
            //Quick hack to not create new page when enter notification
            System.Type itemType = typeof(MainActivity);

            // By default a tap opens MainActivity; ClearTop clears activities above an existing
            // instance instead of stacking a new one on top.
            Intent resultIntent = new Intent(_context, itemType);
            resultIntent.AddFlags(ActivityFlags.ClearTop);

            if (extras != null && extras.Count > 0)
            {
                if (extras.ContainsKey("LiveAssistanceChatlNotificationIntentExtra"))
                {
                    // The replacement intent targets LiveSupportActivity and carries none of the
                    // flags set above; for example, extras holding the routing key and one other
                    // key give a LiveSupportActivity intent with both entries.
                    resultIntent = new Intent(_context, typeof(LiveSupportActivity));
                }

                // Every extra, the routing key included, is copied as a string extra so the opened
                // activity can read it.
                foreach (var extra in extras)
                {                    
                    resultIntent.PutExtra(extra.Key, extra.Value);                    
                }
            }

            // The identifier is both the request code and the notification id, so a new local
            // notification replaces the one of its identifier and the intent's extras. OneShot lets
            // the tap be used once.
            PendingIntent intent = PendingIntent.GetActivity(_context, (int)identifier, resultIntent, PendingIntentFlags.OneShot | PendingIntentFlags.UpdateCurrent);
            builder.SetContentIntent(intent);

            var manager = (NotificationManager)_context.GetSystemService(Context.NotificationService);
            // On Android 8 and later a notification is only shown if its channel exists, so the
            // channel helper runs before Notify.
            NotificationChannelHelper.CreateGnChannel (manager, _context);
            // Reusing an identifier replaces the notification already shown under it.
            manager.Notify((int)identifier, builder.Build());
        }

        public event LocalNotificationTapped OnLiveAssistanceChatMessageLocalNotificationTapped;

        public void RaiseLiveAssistanceChatMessageLocalNotificationTappedEvent()
        {}

        public void DismissAllNotifications()
        {
            // The using block disposes only the managed wrapper of the system service, after the
            // cancel call has been made.
            using (NotificationManager manager = (NotificationManager)_context.GetSystemService(Context.NotificationService))
            {
                manager.CancelAll();
            }
        }

        public void DismissNotifications(params LocalNotificationIdentifier[] identifiers)
        {
            using (NotificationManager manager = (NotificationManager)_context.GetSystemService(Context.NotificationService))
            {
                // The explicit int in the foreach converts each enum value to the same number that
                // Notify used.
                foreach(int identifer in identifiers)
                {
                    manager.Cancel(identifer);
                }
            }
        }
    }
}
