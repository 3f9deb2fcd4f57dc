/*
 * Telecom Connection for the app's VoIP call, which Android calls back when the user acts in the
 * system call UI and when the audio route changes. Audio state changes are forwarded through the
 * public CallAudioStateChanged delegate, which DroidVoipAudioManager subscribes to. Answer, reject
 * and disconnect go to the IVoipManager resolved from the MvvmCross container. Reject and
 * disconnect first mark the connection disconnected and destroy it. When the incoming-call UI is
 * to be shown, VoipNotificationForegroundService is started as a foreground service.
 */
using System;

using Android.Net;
using Android.Telecom;

using Common.Logging;

using Gandalf.Classes;
using Gandalf.Droid.Platform.Notifications;

using MvvmCross.Platform;

using Common;
using Model;

namespace Gandalf.Droid.Platform.VoIP
{
    public class VoipCallConnection : Connection
    {

        private static readonly ILogger logger = LogProvider.LogManager.GetLogger<VoipCallConnection>();

        /// <summary>
        /// A public field rather than an event, so outside code can read it, as the null check in
        /// DroidVoipAudioManager.Dispose does.
        /// </summary>
        public EventHandler<CallAudioState> CallAudioStateChanged;
        public Guid CallUuid;

        public VoipCallConnection()
        {
        }

        /// <summary>
        /// Constructor the Xamarin runtime uses to wrap an existing Java object from its JNI
        /// handle.
        /// </summary>
        public VoipCallConnection(
            IntPtr handle,
            Android.Runtime.JniHandleOwnership transfer) : base(handle, transfer)
        {
        }

        #region Override methods

        public override void OnCallAudioStateChanged(CallAudioState state)
        {
            try
            {
                // An ObjectDisposedException, possible once OnDisconnect has disposed the
                // connection, is swallowed so the callback returns quietly.
                base.OnCallAudioStateChanged(state);
                logger.Info("VoipCallConnection: OnCallAudioStateChanged " + state.ToString());
                CallAudioStateChanged?.Invoke(this, state);
            }
            catch (ObjectDisposedException)
            {
            }
        }

        public override void OnHold()
        {
            base.OnHold();
            logger.Info("VoipCallConnection: OnHold");
        }

        public override void OnUnhold()
        {
            base.OnUnhold();
            logger.Info("VoipCallConnection: OnUnhold");
        }

        public override void OnAnswer()
        {
            base.OnAnswer();
            logger.Info("VoipCallConnection: OnAnswer");
            var voipManager = Mvx.Resolve<Gandalf.Managers.VoipManager.IVoipManager>();
            // Answering needs a manager, an active call and a call id. If any of them is missing,
            // only a warning is logged and the connection is not set active.
            if (voipManager == null || !voipManager.IsInCall() ||
                voipManager.ActiveCall.CallID == null)
            {
                logger.Warn("PerformAnswerCallAction: Something is null");
                return;
            }

            voipManager.AnswerCall(voipManager.ActiveCall,
                success =>
                {
                    if (success)
                        logger.Info(
                            "Call answered while there is another call ongoing in some other app. Call Accepted Succesfully");
                    else
                        logger.Error(
                            "Failed to accept call while there is another call ongoing in some other app.");
                });
            // SetActive runs as soon as AnswerCall has been started, without waiting for its
            // success callback.
            SetActive();
        }

        public override void OnReject()
        {
            try
            {
                base.OnReject();
                logger.Info("VoipCallConnection: OnReject");
                // The Rejected cause tells Telecom the incoming call was declined. The connection
                // is destroyed before the app-level call is ended.
                var cause = new DisconnectCause(Causes.Rejected);
                SetDisconnected(cause);
                Destroy();

                var voipManager = Mvx.Resolve<Gandalf.Managers.VoipManager.IVoipManager>();
                // Ending the call is asynchronous, and its result is only logged.
                voipManager?.EndCallAsync(success =>
                {
                    if (success)
                        logger.Info("VoipCallConnection: OnReject : Call ended successfully");
                    else
                        logger.Info("VoipCallConnection: OnReject : Failed to end call");
                });
            }
            catch (ObjectDisposedException)
            {
            }
        }

        public override void OnDisconnect()
        {
            try
            {
                base.OnDisconnect();
                logger.Info("VoipCallConnection: OnDisconnect");

                // The Local cause marks the hang-up as coming from this side of the call.
                SetDisconnected(new DisconnectCause(Causes.Local));
                Destroy();

                var voipManager = Mvx.Resolve<Gandalf.Managers.VoipManager.IVoipManager>();

                // Exceptions from resolving the manager or starting the end request are logged by
                // the catch below.
                voipManager.EndCallAsync(success =>
                {
                    if (success)
                    {
                        logger.Info("VoipCallConnection: OnDisconnect : Call ended successfully");
                    }
                    else
                    {
                        logger.Info("VoipCallConnection: OnDisconnect : Failed to end call");
                    }

                    logger.Info("VoipCallConnection: OnDisconnect : Will dispose connection");
                    // Disposal happens inside the callback, after the app-level end attempt has
                    // finished, whether or not it succeeded.
                    VoipCallConnectionService.CurrentVoipCallConnection.Dispose();
                    logger.Info("VoipCallConnection: OnDisconnect : Did dispose connection");
                });
            }
            catch (Exception e)
            {
                logger.Error(e, "Exception caught in OnDisconnect");
            }
        }

        public override void OnShowIncomingCallUi()
        {
            base.OnShowIncomingCallUi();
            logger.Info("VoipCallConnection: OnShowIncomingCallUi");
            // StartForegroundService exists from API 26, and Android requires the started service
            // to call StartForeground soon after it starts.
            var i = new Android.Content.Intent(Android.App.Application.Context,
                Java.Lang.Class.FromType(typeof(VoipNotificationForegroundService)));
            i.PutExtra("inputExtra", "voip data will go here");
            Android.App.Application.Context.StartForegroundService(i);
        }

        #endregion
    }
}
