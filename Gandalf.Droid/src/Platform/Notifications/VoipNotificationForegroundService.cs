/*
 * Runs a foreground service that shows the call notification on its own channel: either an
 * incoming-call notification with accept and decline buttons and a full-screen activity, or an
 * ongoing-call notification with a running timer and an end-call button. OnCreate resolves the
 * voip manager and registers the channel once per instance. Each OnStartCommand chooses the
 * notification by the intent action, stores it in the shared builder field and promotes the
 * service with StartForeground under one fixed id, so a later start replaces the earlier
 * notification. The RequestServiceStop action, sent by the button receiver, removes the
 * notification and stops the service. Both builders read the manager's active call, so a call must
 * exist whenever the service is started.
 */
using System;
using Resources;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.OS;
using Android.Graphics;
using Android.Net;
using Android.Text;
using Android.Media;
using Firebase.Iid;
using Common.Logging;
using Gandalf.Droid.Areas.Personal.LiveSupport;
using Gandalf.Droid.Extensions;
using MvvmCross.Platform;
using MvvmCross.Platform.Droid.Platform;
using Gandalf.Managers.VoipManager;
using CyveZo.App.Tracking.Extensions;
using CyveZo.XPlatform.CloudCommonData;

namespace Gandalf.Droid.Platform.Notifications
{
    [Service(Label = "VoipNotificationForegroundService",
             Permission = "android.permission.USE_FULL_SCREEN_INTENT")]

    public class VoipNotificationForegroundService : Service
    {
        private static readonly ILogger logger = LogProvider.LogManager.GetLogger<VoipNotificationForegroundService>();
        /// <summary>
        /// Prefixed with the package name so the action strings belong to this app; callers must
        /// send these exact values.
        /// </summary>
        public static readonly string RequestServiceStop = Application.Context.PackageName + ".request_service_stop";
        public static readonly string OngoingCallInBackground = Application.Context.PackageName + ".ongoing_call_in_background";
        /// <summary>
        /// Shared by both notification kinds, so moving from incoming to ongoing updates the one
        /// notification in place.
        /// </summary>
        private const int VoipNotificationId = 121;
        Bitmap _assistLiveBitmapDark;
        Bitmap _assistLiveBitmap;
        /// <summary>
        /// Set by whichever Create method ran last, then read by StartForeground in the same
        /// OnStartCommand.
        /// </summary>
        Notification.Builder _notificationBuilder;

        private IVoipManager _voipManager;

        public override void OnCreate()
        {
            base.OnCreate();
            _voipManager = Mvx.Resolve<IVoipManager>();
            CreateChannel();
        }

        public override StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
        {
            try
            {
                // A null intent throws here; the exception is caught below and only logged.
                if (intent.Action == RequestServiceStop)
                {
                    StopForegroundService();
                    // Returns before StartForeground, so no notification is posted while the
                    // service is stopping.
                    return StartCommandResult.NotSticky;
                }

                if (intent.Action == OngoingCallInBackground)
                {
                    CreateOnGoingCallNotification();
                }
                else
                {
                    // Any other action, including none, builds the incoming-call notification.
                    CreateInComingCallNotification();
                }

                StartForeground(VoipNotificationId, _notificationBuilder.Build());
            }
            catch (Exception ex)
            {
                // Only the message is logged at Trace level; an exception thrown before
                // StartForeground leaves no notification shown.
                logger.Trace("Exception : {0}", ex.Message);
            }
            // NotSticky means the system does not recreate the service after killing it.
            return StartCommandResult.NotSticky;
        }

        void CreateInComingCallNotification()
        {
            // Action Accept
            Intent callAccept = new Intent(global::Android.App.Application.Context, Java.Lang.Class.FromType(typeof(VoipNotificationButtonsActionReceiver)));
            callAccept.PutExtra("CallResponseAction", "CallAcceptAction");

            // Action Decline
            Intent callReject = new Intent(global::Android.App.Application.Context, Java.Lang.Class.FromType(typeof(VoipNotificationButtonsActionReceiver)));
            callReject.PutExtra("CallResponseAction", "CallRejectAction");

            // General Notification
            Intent intent = new Intent(Intent.ActionMain, null);
            intent.SetFlags(ActivityFlags.NoUserAction);
            intent.SetFlags(ActivityFlags.NewTask);
            intent.SetClass(global::Android.App.Application.Context, Java.Lang.Class.FromType(typeof(LiveSupportCallActivity)));

            // Both broadcasts target the same receiver and differ only in extras, which
            // PendingIntent matching ignores, so the separate request codes 1200 and 1201 keep
            // them apart; UpdateCurrent refreshes the extras when an intent is reused.
            PendingIntent pendingCallAccept = PendingIntent.GetBroadcast(global::Android.App.Application.Context, 1200, callAccept, PendingIntentFlags.UpdateCurrent);
            PendingIntent pendingCallReject = PendingIntent.GetBroadcast(global::Android.App.Application.Context, 1201, callReject, PendingIntentFlags.UpdateCurrent);
            // Used as the full-screen intent below, so the call activity can open over the current
            // screen when the call arrives.
            PendingIntent pendingNotificationIntent = PendingIntent.GetActivity(global::Android.App.Application.Context, 1, intent, 0);

            // The labels are wrapped in HTML font tags so that accept shows green and decline
            // shows red.
            Notification.Action accept = new Notification.Action.Builder(Resource.Drawable.Icon, Html.FromHtml("<font color=\"" + "#008000" + "\">" + Strings.AssistLiveCallNotificationActionAccept + "</font>"), pendingCallAccept).Build();
            Notification.Action reject = new Notification.Action.Builder(Resource.Drawable.Icon, Html.FromHtml("<font color=\"" + "#FF0000" + "\">" + Strings.AssistLiveCallNotificationActionDecline + "</font>"), pendingCallReject).Build();

            Color notificationColor = SharedThemeManager.DarkTheme.Brand.ToDroidColor();

            // The content text replaces the [HCP.name] placeholder with the caller name from the
            // active call's payload, so ActiveCall and its payload must be non-null here.
            _notificationBuilder =
          new Notification.Builder(global::Android.App.Application.Context, "voipGNChannel")
             .SetColor((int) notificationColor)
             .SetOngoing(true)
             .SetContentText(Strings.AssistLiveCallNotificationText.Replace("[HCP.name]", _voipManager.ActiveCall.Payload.CallerName))
             .SetContentTitle(Strings.AssistLiveCallNotificationTitle)
             .SetSmallIcon(Resource.Drawable.NotificationIcon)
             .SetCategory("call")
             .AddAction(accept)
             .AddAction(reject)
             .SetFullScreenIntent(pendingNotificationIntent, true);
        }

        void CreateOnGoingCallNotification()
        {
            // Get Bitmap for assist live notification
            _assistLiveBitmapDark = BitmapFactory.DecodeResource(Resources, Resource.Drawable.LiveAssistCallDotsDark);
            // Both bitmaps are decoded on every ongoing-call start; IsDarkTheme decides which one
            // becomes the large icon.
            _assistLiveBitmap = BitmapFactory.DecodeResource(Resources, Resource.Drawable.LiveAssistCallNotificationImage);


            Intent callEnd = new Intent(this, Java.Lang.Class.FromType(typeof(VoipNotificationButtonsActionReceiver)));
            callEnd.PutExtra("CallResponseAction", "CallHangUp");

            // Request code 60 differs from the incoming-call codes, so this broadcast does not
            // overwrite the accept or decline intents.
            PendingIntent pendingCallEnd = PendingIntent.GetBroadcast(this, 60, callEnd, PendingIntentFlags.UpdateCurrent);
            Intent intent = new Intent(this, Java.Lang.Class.FromType(typeof(LiveSupportActivity)));
            PendingIntent pendingNotificationIntent = PendingIntent.GetActivity(this, 61, intent, 0);

            Notification.Action endCall = new Notification.Action.Builder(Resource.Drawable.Icon, global::Resources.Strings.AssistLiveEndCall, pendingCallEnd).Build();

            // The chronometer counts from SetWhen: Accepted is converted to Unix seconds and
            // multiplied by 1000 to get the milliseconds Notification.When expects, so 1,000 s
            // becomes 1,000,000 ms and the timer shows time since the call was accepted rather
            // than since posting.
            _notificationBuilder = new Notification.Builder(global::Android.App.Application.Context, "voipGNChannel")
                .SetOngoing(true)
                .SetContentText(Strings.AssistLiveReturnToCall)
                .SetContentTitle(Strings.AssistLiveOngoingVoiceCall)
                .SetSmallIcon(Resource.Drawable.NotificationIcon)
                .SetUsesChronometer(true)
                .SetCategory("call")
                .SetLargeIcon(IsDarkTheme() ? _assistLiveBitmap : _assistLiveBitmapDark)
                .SetContentIntent(pendingNotificationIntent)
                // ShowWhen and When make sure the elapsed time shows the correct time...
                .SetShowWhen(true)
                .SetWhen(_voipManager.ActiveCall.Accepted.FromLocalToUnixTime() * 1000)
                .AddAction(endCall);
        }

        public override global::Android.OS.IBinder OnBind(Intent intent)
        {
            // Binding is not supported; the service is only started and stopped through intents.
            return null;
        }

        void StopForegroundService()
        {
            logger.Info("Service requested to be stopped");
            // Passing true removes the notification together with the foreground state, and
            // StopSelf then ends the service.
            StopForeground(true);
            StopSelf();
        }

        void CreateChannel()
        {
            // Specific channel used for VOIP notification... Android O and above...
            if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
            {
                // Max importance lets the notification appear as a heads-up alert; registering an
                // existing channel id again does not change its sound or importance, so repeated
                // OnCreate calls have no further effect.
                NotificationChannel channel = new NotificationChannel("voipGNChannel", global::Resources.Strings.AssistLiveCallNotificationTitle, NotificationImportance.Max)
                {
                    Description = global::Resources.Strings.AssistLiveCallNotificationTitle
                };
                // Uses the device's current ringtone with ringtone usage, so an incoming call
                // rings like a phone call rather than playing a short notification sound.
                channel.SetSound(RingtoneManager.GetActualDefaultRingtoneUri(global::Android.App.Application.Context, RingtoneType.Ringtone),
                new AudioAttributes.Builder()
                    .SetContentType(AudioContentType.Sonification)
                    .SetUsage(AudioUsageKind.NotificationRingtone)
                    .Build());

                var notificationManager = (NotificationManager)global::Android.App.Application.Context.GetSystemService(Context.NotificationService);
                notificationManager?.CreateNotificationChannel(channel);
            }
        }

        bool IsDarkTheme()
        {

            // Keeps only the night-mode bits; an undefined mode falls through to false, the same
            // result as NightNo.
            int nightModeFlags = Resources.Configuration.UiMode.ToInt() & UiMode.NightMask.ToInt();
            if (nightModeFlags == UiMode.NightNo.ToInt())
            {
                return false;
            }
            if (nightModeFlags == UiMode.NightYes.ToInt())
            {
                return true;
            }
            return false;
        }
    }
}
