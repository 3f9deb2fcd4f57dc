/*
 * Receives Firebase push messages and sends each one to either the ROS path or the VoIP call path.
 * A valid ROS payload is shown as an OS notification when the app is not in the foreground, and is
 * then passed to RosNotificationHelper; any other payload is tried as VoIP. A StartCall push is
 * validated, checked against the rejection rules, closes open live-assistance screens and is
 * reported to Android telecom with a 60-second answer window. A CancelCall push ends the matching
 * call. A missed call stores a timestamp, then posts a local notification or runs the startup flow
 * depending on app focus.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using Android.App;
using Android.Content;

using Firebase.Messaging;

using Gandalf.Droid.Extensions;
using Gandalf.Extensions;
using Gandalf.ROS;

using MvvmCross.Platform;

using Resources;

using AppNotificationManager = Android.App.NotificationManager;
using OSBuild = Android.OS.Build;
using Gandalf.Droid.Platform.VoIP;
using System.Globalization;


namespace Gandalf.Droid.Platform.Notifications
{
    [Service(Exported = false, DirectBootAware = true, Enabled = true)]
    [IntentFilter(new[] { "com.google.firebase.MESSAGING_EVENT" })]
    public class NotificationFirebaseListenerService : FirebaseMessagingService, IApplicationStateReporter
    {
        static readonly global::Common.Logging.ILogger logger = global::Common.Logging.LogProvider.LogManager.GetLogger<NotificationFirebaseListenerService>();
        // These static fields are resolved when the type is first used, so the MvvmCross container
        // must already be set up by then.
        static readonly global::Persistence.IPersistenceManager _persistenceManager = Mvx.Resolve<global::Persistence.IPersistenceManager>();
        static readonly Model.Managers.IAppStateManager _appStateManager = Mvx.Resolve<Model.Managers.IAppStateManager>();

        // Used as both key and value of the extra on the missed-call local notification.
        // HandleLocalNotifications treats an intent as a missed-call tap only when both match.
        public const string MissedCallNotificationIntentExtra = "MissedCallNotificationIntentExtra";

        // Checks the live process state on each read, so repeated reads can give different
        // answers.
        public bool IsApplicationActive => AppState.IsInForeground(this);

        public override void OnMessageReceived(RemoteMessage message)
        {
            logger.Debug("Notification message from: {0}", message.From);

            foreach (var itemPair in message.Data)
            {
                logger.Debug("Key = {0}, Value = {1}", itemPair.Key, itemPair.Value);
            }

            try
            {
                AndroidRosRemoteNotificationInfo rosRemoteNotificationInfo = AndroidRosRemoteNotificationInfo.Parse(message.Data);

                // A type that is missing, blank or unrecognised means this is not a ROS push, so
                // the payload is tried as VoIP instead.
                if (!rosRemoteNotificationInfo.IsValid)
                {
                    HandleVoipNotification(message);
                }
                else
                {
                    //Show an os notification when the ROS notification is arrived while app is not active/foreground
                    if (!IsApplicationActive)
                        ShowNotification(rosRemoteNotificationInfo);

                    // Passes a null action because a push delivery has no intent action, whereas
                    // the intent path passes intent.Action.
                    RosNotificationHelper.HandleNotification(this, rosRemoteNotificationInfo, null, IsApplicationActive);
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex, "NotificationFirebaseListenerService.OnMessageReceived failed!");
            }
        }

        private void ShowNotification(AndroidRosRemoteNotificationInfo notificationInfo)
        {
            Android.Graphics.Color brandColor = SharedThemeManager.DarkTheme.Brand.ToDroidColor();

            Android.Support.V4.App.NotificationCompat.Builder builder =
                new Android.Support.V4.App.NotificationCompat.Builder(this, "defaultGNChannel")
            .SetContentTitle(Resources.GetString(Resource.String.app_name))
            .SetContentText(notificationInfo.Message)
            .SetAutoCancel(true)
            .SetColor((int)brandColor)
            .SetSmallIcon(Resource.Drawable.notification_icon);

            // SoundsEnabled is a string flag. Only the exact value "1" turns on the custom sound,
            // which is read from this package's raw resource "notification".
            if (CommonConfig.SoundsEnabled == "1")
            {
                Android.Net.Uri alarmSound =
                    Android.Net.Uri.Parse(string.Format("android.resource://{0}/raw/notification", PackageName));

                builder.SetSound(alarmSound);
            }

            // The extras use the same keys that AndroidRosRemoteNotificationInfo.Parse(Bundle)
            // reads, so MainActivity can rebuild the notification info when the notification is
            // tapped.
            Intent intent = new Intent(this, typeof(MainActivity));
            intent.PutExtra("message", notificationInfo.Message);
            intent.PutExtra(RosRemoteNotificationInfo.messageKeyType, notificationInfo.NotificationType.ToString());
            intent.PutExtra("gn-rsr-id", notificationInfo.RsrId);

            // Handle TMP Notification - Create the PendingIntent with NotificationRateLaterReceiver
            // when it is FPR notification. This is a sceanrio when app is in background. For fg scenario handled in HandleNotificationClicked
            if (notificationInfo.NotificationType == RosRemoteNotificationType.FPRRatingRequest || notificationInfo.NotificationType == RosRemoteNotificationType.FPRRatingRequestReminder
                || notificationInfo.NotificationType == RosRemoteNotificationType.FPRRatingRequestFinal)
            {
                // The Rate action marks the tap as a rating choice. The same PendingIntent serves
                // both the notification body and the Rate button.
                intent.SetAction(RosRemoteActionType.Rate.ToString());
                // CancelCurrent replaces any existing pending intent with request code 0, so the
                // extras belong to the latest notification.
                PendingIntent resultPendingIntent = PendingIntent.GetActivity(this, 0, intent, PendingIntentFlags.CancelCurrent);
                builder.SetContentIntent(resultPendingIntent);
                builder.AddAction(0, Strings.FPRNotificationButtonLabelRate, resultPendingIntent);

                // Compares enum values, so which rating types get a Later button depends on their
                // order in RosRemoteNotificationType. FPRRatingRequestFinal itself never gets one.
                if (notificationInfo.NotificationType < RosRemoteNotificationType.FPRRatingRequestFinal)
                {
                    Intent ratelaterIntent = new Intent(this, typeof(NotificationRateLaterReceiver));
                    // The Later button broadcasts to NotificationRateLaterReceiver, and OneShot
                    // lets that pending intent fire only once.
                    PendingIntent pendingIntent1 = PendingIntent.GetBroadcast(this, 0, ratelaterIntent, PendingIntentFlags.OneShot);
                    builder.AddAction(0, Strings.FPRNotificationButtonLabelLater, pendingIntent1);
                }
            }
            else
            {
                // ClearTop brings an existing MainActivity forward and finishes the activities
                // above it, instead of stacking a new instance.
                intent.AddFlags(ActivityFlags.ClearTop);
                PendingIntent resultPendingIntent = PendingIntent.GetActivity(this, 0, intent, PendingIntentFlags.OneShot);
                builder.SetContentIntent(resultPendingIntent);
            }

            AppNotificationManager notificationManager = (AppNotificationManager)GetSystemService(NotificationService);
            // Called on every post so that the channel the builder names exists before Notify
            // runs.
            NotificationChannelHelper.CreateGnChannel(notificationManager, this);
            // All ROS notifications share one id, so a new one replaces the previous one, and the
            // intent handler can cancel it by that id.
            notificationManager.Notify(RosNotificationHelper.ROSNotificationId, builder.Build());
        }

        void HandleVoipNotification(RemoteMessage message)
        {
            logger.Trace(nameof(HandleVoipNotification));

            try
            {
                AndroidVoipNotificationInfo voipNotificationInfo = AndroidVoipNotificationInfo.Parse(message.Data);

                // Parse may return null or an invalid info, and both cases drop the push after
                // logging.
                if (voipNotificationInfo == null || !voipNotificationInfo.IsValid)
                {
                    logger.Error($"{nameof(HandleVoipNotification)}, DidReceiveIncomingPush (VoIP), Notification is ignored due to invalid payload");

                    return;
                }

                logger.Info("Voip notification type: " + voipNotificationInfo.ToString());
                // Notification types other than StartCall and CancelCall are logged and otherwise
                // ignored.
                switch (voipNotificationInfo.NotificationType)
                {
                    case AndroidVoipNotificationInfo.AndroidVoipNotificationType.StartCall:

                        HandleStartCallNotification(voipNotificationInfo);

                        break;
                    case AndroidVoipNotificationInfo.AndroidVoipNotificationType.CancelCall:
                        // The cancel path works on a copy of the raw data and reads the sessionid
                        // and reason keys itself, not from the parsed info.
                        HandleCancelCallNotification(new Dictionary<string, string>(message.Data));
                        break;
                }
            }
            catch (Exception exception)
            {
                logger.Error(exception, $"Exception occured in {nameof(HandleVoipNotification)} (VoIP)");
            }
        }

        void HandleStartCallNotification(AndroidVoipNotificationInfo voipNotificationInfo)
        {
            logger.Info($"{nameof(HandleStartCallNotification)}");

            // All five fields must be non-empty. The tracker event records only which fields were
            // null, so an empty string fails this check but reports as not null.
            if (string.IsNullOrEmpty(voipNotificationInfo.SessionId)
            || string.IsNullOrEmpty(voipNotificationInfo.TokenId)
            || string.IsNullOrEmpty(voipNotificationInfo.HasVideoObj)
            || string.IsNullOrEmpty(voipNotificationInfo.CallerName)
            || string.IsNullOrEmpty(voipNotificationInfo.ApiKey))
            {
                Mvx.Resolve<CyveZo.App.Tracking.ITracker>().GetEvent<CyveZo.App.Tracking.Gandalf.Events.ILiveAssistanceEvent>().InvalidNotificationReceived(
                                    sessionIdIsNull: voipNotificationInfo.SessionId == null,
                                    tokenIdIsNull: voipNotificationInfo.TokenId == null,
                                    hasVideoIsNull: voipNotificationInfo.HasVideoObj == null,
                                    callerNameIsNull: voipNotificationInfo.CallerName == null,
                                    apiKeyIsNull: voipNotificationInfo.ApiKey == null);

                logger.Error($"{nameof(HandleStartCallNotification)}, DidReceiveIncomingPush (VoIP), Notification is ignored due to invalid payload");

                return;
            }

            // Only the exact string "1" means video; any other value, such as "0" or "true", gives
            // false.
            bool hasVideo = voipNotificationInfo.HasVideoObj.ToString() == "1";

            Managers.VoipManager.VoipPayload voipPayLoad = new Managers.VoipManager.VoipPayload()
            {
                ApiKey = voipNotificationInfo.ApiKey,
                SessionId = voipNotificationInfo.SessionId,
                TokenId = voipNotificationInfo.TokenId,
                HasVideo = hasVideo,
                CallerName = voipNotificationInfo.CallerName,
                SuspendRendezvousService = voipNotificationInfo.SuspendRendezvousService
            };

            // A fresh CallID identifies the call locally, separate from the cloud's SessionId in
            // the payload. The timeout check in ReportIncomingCallToOS matches on this CallID.
            Managers.VoipManager.VoipCallInfo voipCallInfo = new Managers.VoipManager.VoipCallInfo()
            {
                CallID = Guid.NewGuid(),
                Payload = voipPayLoad
            };

            // Waits for the rejection check. When it returns true, the rejection has already been
            // reported to the cloud and the call goes no further.
            if (CheckAndReportRejectedReason(voipCallInfo).Result)
            {
                return;
            }

            // Live-assistance screens from an earlier session are closed before the OS is told
            // about the new call.
            CloseAllLiveAssistanceUI();

            // The returned task is not awaited, so its 60-second answer window does not hold up
            // this handler.
            ReportIncomingCallToOS(voipCallInfo);
        }

        void CloseAllLiveAssistanceUI()
        {
            // Runs only when the VoIP manager reports IsBound; otherwise nothing is closed.
            if (Mvx.Resolve<Managers.VoipManager.IVoipManager>().IsBound)
            {
                Activity act = null;
                try
                {
                    Activity currentActivity = Mvx.Resolve<MvvmCross.Platform.Droid.Platform.IMvxAndroidCurrentTopActivity>()?.Activity;
                    IList<Fragment> fragments = currentActivity?.FragmentManager?.Fragments;
                    // First pass: closes every MvvmCross fragment view on a top
                    // LiveSupportActivity. A SessionEndedViewModel closes through OnClose, and
                    // other views close through NavigationHelper.
                    if (currentActivity != null && currentActivity is LiveSupportActivity && fragments != null)
                    {
                        foreach (Fragment fragment in fragments)
                        {
                            if (fragment is MvvmCross.Droid.Shared.Fragments.IMvxFragmentView mvxFragmentView)
                            {
                                if (mvxFragmentView is ViewModels.OpenTok.SessionEndedViewModel sessionEndedViewModel)
                                {
                                    sessionEndedViewModel.OnClose();
                                }
                                else
                                {
                                    ViewModels.NavigationHelper.Close(mvxFragmentView.ViewModel);
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Failures are logged at Info level, and the second pass still runs.
                    logger.Info(ex, "Exception occured while trying to close fragments in LiveSupportActivity");
                }

                try
                {
                    //Close Activity
                    Activity currentActivity = Mvx.Resolve<MvvmCross.Platform.Droid.Platform.IMvxAndroidCurrentTopActivity>()?.Activity;
                    // Second pass: runs up to 10 rounds, each finishing the current top
                    // LiveSupportActivity that still has a view model, so stacked instances close
                    // one at a time.
                    for(int i=0; i<10; ++i)
                    {
                        currentActivity = Mvx.Resolve<MvvmCross.Platform.Droid.Platform.IMvxAndroidCurrentTopActivity>()?.Activity;
                        if (currentActivity != null && currentActivity is LiveSupportActivity liveSupportActivity && liveSupportActivity.ViewModel != null)
                        {
                            act = currentActivity;
                            liveSupportActivity.CallEndCallOnDestroy = false;
                            ViewModels.OpenTok.LiveAssistanceViewModel viewModel = liveSupportActivity.ViewModel;
                            viewModel.LiveSupportVMClose(false);
                            viewModel.CloseViewCommand.Execute();
                            liveSupportActivity.Finish();
                        }
                        // Checks up to 100 times whether the finished activity is still on top,
                        // and leaves the loop as soon as it is not.
                        for (int j = 0; j < 100; ++j)
                        {
                            if (act == Mvx.Resolve<MvvmCross.Platform.Droid.Platform.IMvxAndroidCurrentTopActivity>()?.Activity)
                            {
                                System.Threading.Tasks.Task.Delay(100);
                                continue;
                            }
                            break;
                        }
                        // Stops once the top activity seen at the start of the round was not a
                        // LiveSupportActivity with a view model, meaning nothing is left to close.
                        if (!(currentActivity is LiveSupportActivity closedActivity && closedActivity.ViewModel != null))
                            break;
                    }
                }
                catch (Exception ex)
                {
                    logger.Info(ex, "Exception occured while trying to close LiveSupportActivity");
                }
            }
        }

        void HandleCancelCallNotification(Dictionary<string, string> apsDict)
        {
            logger.Info(nameof(HandleCancelCallNotification) + ", {0}", apsDict);

            // A missing key leaves the value null.
            apsDict.TryGetValue("sessionid", out var callString);
            apsDict.TryGetValue("reason", out string reasonString);

            string cancelledCallId = callString;
            string reason = reasonString;
            Managers.VoipManager.IVoipManager voipManager = Mvx.Resolve<Managers.VoipManager.IVoipManager>();
            Managers.VoipManager.IVoipCloudWrapper voipCloudWrapper = Mvx.Resolve<Managers.VoipManager.IVoipCloudWrapper>();
            // Acts only when the cancel names the call in progress; any other cancel is ignored.
            if (voipManager != null && voipManager.IsInCall(cancelledCallId))
            {
                logger.Info($"{nameof(HandleCancelCallNotification)}, call was cancelled by cloud.");

                // The session is recorded as cancelled before the system is asked to end the call.
                voipCloudWrapper.UpdateCancellationHistory(cancelledCallId);

                voipManager.RequestSystemToEndCall();
                // Shows the missed-call notice only when the reason equals the enum name of the
                // rendezvous-service missing-permission status.
                if (reason == CyveZo.XPlatform.CloudCommonData.TAAppConnectionStatus.TAConnectionStatusRendezvousServiceMissingPermission.ToString())
                    NotifyUserAboutMissedCallAsync().FireAndForgetSafeAsync();
            }
        }

        // Applies the rejection rules in a fixed order: denied permissions, then a call already in
        // progress, then demo mode. On the first match it makes sure the cloud is registered,
        // reports the rejection with that reason code and returns true. False means the call may
        // proceed. Only the permission case is also tracked.
        public static async Task<bool> CheckAndReportRejectedReason(Managers.VoipManager.VoipCallInfo voipCallInfo)
        {
            Managers.VoipManager.IVoipCloudWrapper voipCloudWrapper = Mvx.Resolve<Managers.VoipManager.IVoipCloudWrapper>();
            Model.IHearingModel hearingModel = Mvx.GetSingleton<Model.IHearingModel>();
            Managers.VoipManager.IVoipManager voipCallManager = Mvx.Resolve<Managers.VoipManager.IVoipManager>();

            // The permission values are logged for every incoming call, before any decision is
            // made.
            DroidVoipPermissionHelper.LogPermissionValues();

            if (DroidVoipPermissionHelper.OneOrMorePermissionsWasActivilyDeniedByUser)
            {
                logger.Error($"{nameof(CheckAndReportRejectedReason)}, one or more permissions not granted.");
                TrackRejectedCall(CyveZo.XPlatform.CloudCommonData.TAAppRejectedReasonCode.TAAppRejectedReasonSystemPermission);
                // Registration is ensured first, so the cloud is registered before the rejection
                // is sent.
                await EnsureCloudStateIsValid();
                await voipCloudWrapper.ReportCallRejectedAsync(voipCallInfo, CyveZo.XPlatform.CloudCommonData.TAAppRejectedReasonCode.TAAppRejectedReasonSystemPermission);
                return true;
            }

            if (voipCallManager.IsInCall())
            {
                logger.Info($"{nameof(CheckAndReportRejectedReason)}, Already In Call.");
                await EnsureCloudStateIsValid();
                await voipCloudWrapper.ReportCallRejectedAsync(voipCallInfo, CyveZo.XPlatform.CloudCommonData.TAAppRejectedReasonCode.TAAppRejectedReasonClientBusy);
                return true;
            }

            if (hearingModel.DemoMode)
            {
                logger.Info($"{nameof(CheckAndReportRejectedReason)}, Is in DemoMode.");
                await EnsureCloudStateIsValid();
                await voipCloudWrapper.ReportCallRejectedAsync(voipCallInfo, CyveZo.XPlatform.CloudCommonData.TAAppRejectedReasonCode.TAAppRejectedReasonDemoMode);
                return true;
            }

            return false;
        }

        // Registers the call with Android telecom and then waits 60 seconds. If the VoIP manager
        // is still not connected and this CallID is still in a call, the call is ended as
        // unanswered. The user is told of the missed call, and the no-answer rejection is tracked
        // and reported to the cloud. Nothing happens when TelecomManager or the phone account
        // handle is unavailable.
        public static async Task ReportIncomingCallToOS(Managers.VoipManager.VoipCallInfo voipCallInfo)
        {
            logger.Info($"ReportIncomingCallToOS : Going to report in coming call to OS");
            Managers.VoipManager.IVoipCloudWrapper voipCloudWrapper = Mvx.Resolve<Managers.VoipManager.IVoipCloudWrapper>();
            CyveZo.App.Tracking.ITracker tracker = Mvx.Resolve<CyveZo.App.Tracking.ITracker>();
            Managers.VoipManager.IVoipManager voipCallManager = Mvx.Resolve<Managers.VoipManager.IVoipManager>();

            try
            {
                Android.Telecom.TelecomManager telecomManager = Android.App.Application.Context.GetSystemService(Context.TelecomService) as Android.Telecom.TelecomManager;
                if (telecomManager != null)
                {
                    Android.Telecom.PhoneAccountHandle phoneAccountHandle = DroidVoipCallingPrepManager.RegisterAndGetPhoneAccountHandle();
                    if (phoneAccountHandle != null)
                    {
                        Android.OS.Bundle extras = new Android.OS.Bundle();
                        // The caller name becomes the scheme-specific part of a sip URI, which
                        // telecom uses as the incoming address; a null payload gives a null part.
                        Android.Net.Uri sipAddressUri = Android.Net.Uri.FromParts("sip", voipCallInfo.Payload?.CallerName, null);
                        extras.PutParcelable(Android.Telecom.TelecomManager.ExtraIncomingCallAddress, sipAddressUri);
                        extras.PutParcelable(Android.Telecom.TelecomManager.ExtraPhoneAccountHandle, phoneAccountHandle);
                        // The call is always offered with bidirectional video, whatever the
                        // payload's HasVideo value.
                        extras.PutInt(Android.Telecom.TelecomManager.ExtraStartCallWithVideoState, (int)Android.Telecom.VideoProfileState.Bidirectional);
                        //Create the call before reporting to os
                        voipCallManager.ActiveCall = voipCallInfo;

                        logger.Info("ReportIncomingCallToOS, Adding Incoming Call to Telecom Manager.");

                        // Hands the call to the system, which then creates the incoming connection
                        // through the ConnectionService tied to the registered phone account.
                        telecomManager.AddNewIncomingCall(phoneAccountHandle, extras);

                        logger.Info("ReportIncomingCallToOS : Call reported to OS successfully");

                        //Report Call Recieved To Cloud Async
                        ReportCallReceivedInBackground(voipCallInfo).FireAndForgetSafeAsync();

                        // A fixed 60000 ms ring window. The task stays alive that long even if the
                        // call is answered or cancelled earlier.
                        await System.Threading.Tasks.Task.Delay(60000);
                        // An answered call ends the timeout path here.
                        if (voipCallManager.IsConnected)
                            return;

                        // Only the call this task reported is ended, so a newer call that replaced
                        // it is left alone.
                        if (voipCallManager.IsInCall(voipCallInfo.CallID))
                        {
                            logger.Info("Call not answered - Will end call due to timeout.");
                            //Hangup to remove question
                            voipCallManager.RequestSystemToEndCall();

                            NotifyUserAboutMissedCallAsync().FireAndForgetSafeAsync();

                            TrackRejectedCall(CyveZo.XPlatform.CloudCommonData.TAAppRejectedReasonCode.TAAppRejectedReasonNoAnswer);

                            tracker.GetEvent<CyveZo.App.Tracking.Gandalf.Events.ILiveAssistanceEvent>().SessionStarted(successful: false,
                                                         resultDescription: "TimedOut",
                                                         servicePackageId: null,
                                                         rating: null,
                                                         textlines: null);

                            await voipCloudWrapper.ReportCallRejectedAsync(voipCallInfo, CyveZo.XPlatform.CloudCommonData.TAAppRejectedReasonCode.TAAppRejectedReasonNoAnswer);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                logger.Error("Exception : " + e.Message);
                await voipCloudWrapper.ReportCallRejectedAsync(voipCallInfo, CyveZo.XPlatform.CloudCommonData.TAAppRejectedReasonCode.TAAppRejectedReasonDemoMode);
            }
        }

        // Records the missed-call time first, then waits for the app state to settle, with
        // AppStateHelper given the value 2000. The final focus then decides the outcome: an
        // unfocused app gets a local notification, and a focused app runs the startup manager.
        private static async Task NotifyUserAboutMissedCallAsync()
        {
            SetLAMissedCallTimeStamp();
            await new Helpers.AppStateHelper(_appStateManager, 2000)
                .WaitForAppStateToSettleAsync();

            if (!_appStateManager.IsAppFocused)
            {
                SendLiveAssistanceMissedCallNotification();
            }
            else
            {
                PresentLiveAssistanceMissedCallDialog();
            }
        }

        private static void PresentLiveAssistanceMissedCallDialog()
        {
            Mvx.GetSingleton<Managers.IStartupManager>().Start();
        }

        private static void SetLAMissedCallTimeStamp()
        {
            // Stored with the invariant culture, so the text has the same format whatever the
            // device locale.
            _persistenceManager.SetUserSetting("settings.la.missedCall.timestamp",
                DateTime.Now.ToString(CultureInfo.InvariantCulture));
        }

        private static void SendLiveAssistanceMissedCallNotification()
        {
            var localNotification = Mvx.GetSingleton<Classes.ILocalNotification>();
            var title = new Classes.StringsIds("AssistLiveNotificationTitle");
            var bodyText = new Classes.StringsIds("AssistLiveNotificationBodyText");

            // The extra pair marks the notification so that HandleLocalNotifications can recognise
            // the tap.
            localNotification.SendLocalNotification(title.Text, null, bodyText.Text, Classes.LocalNotificationIdentifier.LiveAssistanceMissedCall, true, new Dictionary<string, string> { { MissedCallNotificationIntentExtra, MissedCallNotificationIntentExtra } }, null);
        }

        // Entry point for intents from local notifications. A missed-call tap runs
        // AppStateManager.OnStart and then the missed-call startup rule directly. Any other
        // intent, including null, runs the normal startup.
        public static void HandleLocalNotifications(Intent intent)
        {
            if (intent != null && intent.HasExtra(MissedCallNotificationIntentExtra)
                && intent.GetStringExtra(MissedCallNotificationIntentExtra) == MissedCallNotificationIntentExtra)
            {
                Mvx.GetSingleton<Model.Managers.IAppStateManager>().OnStart();
                Mvx.GetSingleton<Managers.IStartupManager>()
                    .GetRule<Managers.StartupManager.Rules.LiveAssistanceMissedCallRule>()
                    .ExecuteAsync();
            }
            else
            {
                Mvx.GetSingleton<Managers.IStartupManager>().Start();
            }
        }

        // Only the no-answer and system-permission reasons produce a tracker event; client-busy
        // and demo-mode rejections are not tracked here.
        private static void TrackRejectedCall(CyveZo.XPlatform.CloudCommonData.TAAppRejectedReasonCode reasonCode)
        {
            CyveZo.App.Tracking.ITracker _tracker = Mvx.Resolve<CyveZo.App.Tracking.ITracker>();
            switch (reasonCode)
            {
                case CyveZo.XPlatform.CloudCommonData.TAAppRejectedReasonCode.TAAppRejectedReasonNoAnswer:
                    _tracker.GetEvent<CyveZo.App.Tracking.Gandalf.Events.ILiveAssistanceEvent>().SessionNotAnswered();
                    break;
                case CyveZo.XPlatform.CloudCommonData.TAAppRejectedReasonCode.TAAppRejectedReasonSystemPermission:
                    // Each flag is true when that permission (record audio, camera or manage own
                    // calls) is not granted at the moment of tracking.
                    _tracker.GetEvent<CyveZo.App.Tracking.Gandalf.Events.ILiveAssistanceEvent>().CallRejectedDueToPermissions(
                                            ((int)Android.App.Application.Context.CheckSelfPermission(Android.Manifest.Permission.RecordAudio)) != (int)Android.Content.PM.Permission.Granted,
                                            ((int)Android.App.Application.Context.CheckSelfPermission(Android.Manifest.Permission.Camera)) != (int)Android.Content.PM.Permission.Granted,
                                            ((int)Android.App.Application.Context.CheckSelfPermission(Android.Manifest.Permission.ManageOwnCalls)) != (int)Android.Content.PM.Permission.Granted);
                    break;
            }
        }

        // The caller does not await this. If the cloud does not confirm receipt, the session is
        // marked cancelled and the ringing call is ended.
        static async Task ReportCallReceivedInBackground(Managers.VoipManager.VoipCallInfo voipCallInfo)
        {
            await EnsureCloudStateIsValid();

            Managers.VoipManager.IVoipCloudWrapper voipCloudWrapper = Mvx.Resolve<Managers.VoipManager.IVoipCloudWrapper>();
            bool success = await voipCloudWrapper.ReportCallReceivedAsync(voipCallInfo);
            if (!success)
            {
                voipCloudWrapper.UpdateCancellationHistory(voipCallInfo.Payload.SessionId);
                Mvx.Resolve<Managers.VoipManager.IVoipManager>().RequestSystemToEndCall();
            }
        }

        private static async Task EnsureCloudStateIsValid()
        {
            //Make sure cloud is register if cloud not not started by cloud push token
            if (Mvx.Resolve<global::Cloud.ICloudManager>().CurrentRegistrationInfo == null)
            {
                logger.Trace($"{nameof(EnsureCloudStateIsValid)} : Cloud not yet initialized, authentication will populate the currrent registration info");
                await RequestAuthentication();
            }
        }

        static async Task RequestAuthentication()
        {
            if (Mvx.GetSingleton<global::Cloud.ICloudManager>().CurrentRegistrationInfo == null)
            {
                logger.Info($"{nameof(RequestAuthentication)} : CurrentRegistrationInfo is null, Starting Registration process.");

                // Enqueuing only schedules the job. The 1000 ms delay gives it time to run but
                // does not confirm that registration finished.
                RegistrationScheduler.EnqueueRegistration(Android.App.Application.Context); //Wait until registration completion

                await System.Threading.Tasks.Task.Delay(1000);
            }
        }
    }
}
