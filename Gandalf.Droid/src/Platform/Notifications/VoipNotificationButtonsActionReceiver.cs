/*
 * Handles the accept, decline and hang-up buttons of the call notifications built by
 * VoipNotificationForegroundService, which put the chosen action in the CallResponseAction extra.
 * OnReceive keeps the broadcast context and passes the action string to PerformClickAction, which
 * drives the voip manager resolved from MvvmCross. The accept and decline paths end by asking the
 * foreground service to stop through StopService, on their early returns as well; hang-up ends the
 * call without a stop request.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Widget;
using Array = System.Array;
using Gandalf.Droid.Platform.VoIP;
using Common.Logging;
using Gandalf.Droid.Areas.Personal.LiveSupport;
using MvvmCross.Platform;
using Gandalf.Managers.VoipManager;
using Model.Managers;
using CyveZo.XPlatform.CloudCommonData;

namespace Gandalf.Droid.Platform.Notifications
{
    [BroadcastReceiver (Enabled = true)]
    public class VoipNotificationButtonsActionReceiver : BroadcastReceiver
    {
        readonly static ILogger logger = LogProvider.LogManager.GetLogger<VoipNotificationButtonsActionReceiver>();
        Context _context;

        public override void OnReceive(Context context, Intent intent)
        {
            // Stored because StopService needs a context to address the service.
            _context = context;

            logger.Debug($"VoipNotificationButtonsActionReceiver OnReceive");
            if (intent?.Extras != null)
            {
                string action = intent.GetStringExtra("CallResponseAction");
                // Intents with no extras, or without this extra, are ignored.
                if (action != null)
                {
                    PerformClickAction(action);
                }
            }
        }

        void PerformClickAction(string action)
        {
            logger.Info($"VoipNotificationButtonsActionReceiver action = {action}");
            var voipManager = Mvx.Resolve<IVoipManager>();
            var appStateManager = Mvx.GetSingleton<IAppStateManager>();
            if (action.Equals("CallAcceptAction"))
            {
                // The null check comes first so it guards IsInCall and ActiveCall, and the
                // notification is removed even when there is no call to answer.
                if (voipManager == null || !voipManager.IsInCall() || voipManager.ActiveCall.CallID == null)
                {
                    StopService();
                    logger.Warn("PerformAnswerCallAction: Something is null");
                    return;
                }

                voipManager.AnswerCall(voipManager.ActiveCall, (success) =>
                {
                    if (success)
                    {
                        logger.Info("VoipNotificationButtonsActionReceiver Call Accepted Succesfully");
                    }
                    else
                    {
                        logger.Info("VoipNotificationButtonsActionReceiver Failed to accept call");
                    }
                });

                // Runs as soon as AnswerCall returns, without waiting for its callback, so the
                // incoming-call notification goes away whether or not answering succeeds later.
                StopService();
            }
            else if (action.Equals("CallRejectAction"))
            {
                var voipCloudWrapper = Mvx.Resolve<IVoipCloudWrapper>();
                logger.Trace("PerformEndCallAction");
                if (!voipManager.IsInCall())
                {
                    StopService();
                    logger.Warn("PerformEndCallAction: ActiveCall is null (WARNING)");
                    return;
                }
                // Declines only when the manager's active call is the one the connection service
                // currently holds; a mismatched id stops the service without ending any call.
                if (!voipManager.ActiveCall.CallID.Equals(VoipCallConnectionService.CurrentVoipCallConnection.CallUuid))
                {
                    StopService();
                    logger.Error("PerformEndCallAction: CallID does not match (ERROR)");
                    return;
                }

                // A call that is not yet connected is reported to the cloud with the HcpRejected
                // reason before the system is asked to end it.
                if (!voipManager.IsConnected)
                {
                    voipCloudWrapper.ReportCallRejectedAsync(voipManager.ActiveCall, TAAppRejectedReasonCode.HcpRejected);
                }

                voipManager.RequestSystemToEndCall();
                StopService();
            }
            else if (action.Equals("CallHangUp"))
            {
                voipManager.RequestSystemToEndCall();
            }
        }

        void StopService()
        {
            // Sent through StartService so the service's OnStartCommand sees the
            // RequestServiceStop action and leaves the foreground.
            Intent service = new Intent(_context, Java.Lang.Class.FromType(typeof(VoipNotificationForegroundService)));
            service.SetAction(VoipNotificationForegroundService.RequestServiceStop);
            Application.Context.StartService(service);
        }
    }
}
