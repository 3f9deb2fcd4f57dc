/*
 * Android implementation of IVoipManager. It tracks at most one active call in ActiveCall, along
 * with connecting, connected and mute flags whose setters raise events. Answering has two paths.
 * AnswerCall stops the ringing notification service, marks the call connected and opens
 * LiveAssistanceViewModel. RequestSystemToAnswerCall accepts through TelecomManager and activates
 * the static connection held by VoipCallConnectionService. Ending goes from RequestSystemToEndCall
 * into EndCallAsync, which clears the call, destroys that connection, raises UserInitiatedEndCall
 * and then waits on an AutoResetEvent. That event is released by SignalEndCallCanContinue or by a
 * timeout, after which the manager marks itself disconnected and reports completion.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using Android;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Media;
using Android.OS;
using Android.Support.V4.Content;
using Android.Telecom;
using Common.Logging;
using Gandalf.Managers.VoipManager;
using Gandalf.ViewModels;
using Gandalf.ViewModels.OpenTok;
using Model;
using Model.Managers;
using MvvmCross.Platform;
using MvvmCross.Platform.Core;
using IConnectionManager = Model.IConnectionManager;

namespace Gandalf.Droid.Platform.VoIP
{
    public class DroidVoipCallManager : IVoipManager
    {
        private static readonly ILogger logger = LogProvider.LogManager.GetLogger<DroidVoipCallManager>();

        private bool _isConnecting = false;
        private bool _isConnected = false;
        private bool _isMicrophoneMuted = false;

        public event ActiveCallStateChangedDelegate StartingConnectionChanged;
        public event EventHandler UserInitiatedEndCall;

        public event ActiveCallStateChangedDelegate ConnectedChanged;

        public event EventHandler DeviceStoppedRinging;

        public event PropertyChangedEventHandler PropertyChanged;

        public VoipCallInfo ActiveCall { get; set; }

        public Guid BasicInfoViewModelId { get; set; }

        public bool IsBound { get; set; }

        public LiveAssistanceViewModel LiveAssistanceViewModel { set; get; }

        /// <summary>
        /// The setter raises StartingConnectionChanged on every assignment, even when the value
        /// does not change.
        /// </summary>
        public bool IsConnecting
        {
            get => _isConnecting;
            set
            {
                _isConnecting = value;
                RaiseStartingConnectionChanged();
            }
        }
        /// <summary>
        /// The setter raises ConnectedChanged on every assignment, even when the value does not
        /// change.
        /// </summary>
        public bool IsConnected
        {
            get => _isConnected;
            set
            {
                _isConnected = value;
                RaiseConnectedChanged();
            }
        }

        public bool IsMicrophoneMuted
        {
            get => _isMicrophoneMuted;
            set
            {
                _isMicrophoneMuted = value;
                PropertyChanged?.Invoke(this, null);
            }
        }

        internal void RaiseStartingConnectionChanged()
        {
            StartingConnectionChanged?.Invoke();
        }

        internal void RaiseConnectedChanged()
        {
            ConnectedChanged?.Invoke();
        }

        /// <summary>
        /// Blocks EndCallAsync until a listener or the timeout signals it. A new instance is
        /// created for each end sequence, so a Set made before EndCallAsync reaches that point is
        /// lost.
        /// </summary>
        private AutoResetEvent _continueEndCallSignal = new AutoResetEvent(false);

        public DroidVoipCallManager()
        {
            BasicInfoViewModelId = default(Guid);
        }

        public bool IsInCall()
        {
            return this.ActiveCall != null;
        }

        /// <summary>
        /// The argument must be a boxed Guid; any other type throws InvalidCastException when a
        /// call is active.
        /// </summary>
        public bool IsInCall(object callID)
        {
            return this.ActiveCall != null && this.ActiveCall.CallID != null && this.ActiveCall.CallID.Equals(((Guid)callID));
        }

        /// <summary>
        /// Matches the active call by its payload session id; with no call or no payload the result
        /// is false.
        /// </summary>
        public bool IsInCall(string sessionId)
        {
            return this.ActiveCall != null && this.ActiveCall.Payload != null && this.ActiveCall.Payload.SessionId == sessionId;
        }

        /// <summary>
        /// With no active call the handler is told true at once. Otherwise the call is cleared, the
        /// system connection and ringing UI are torn down, and the method waits for the continue
        /// signal before marking the manager disconnected.
        /// </summary>
        public async Task EndCallAsync(ActiveCallbackDelegate completionHandler)
        {
            logger.Trace("EndCallAsync");
            if (!IsInCall())
            {
                logger.Warn("EndCallAsync: ActiveCall == null (WARNING)");

                completionHandler?.Invoke(true);
                return;
            }

            // Clearing first means any IsInCall check made during the rest of the sequence,
            // including re-entrant end requests, sees no call.
            this.ClearActiveCall();

            //end call
            try
            {
                // Skipped if no connection was ever created; ending goes on.
                VoipCallConnectionService.CurrentVoipCallConnection?.Destroy();

                DeviceStoppedRinging?.Raise(EventArgs.Empty);

                Intent intent = new Intent(Android.Content.Intent.ActionCloseSystemDialogs);
                Application.Context.SendBroadcast(intent);
                Application.Context.StopService(new Intent(Application.Context, Java.Lang.Class.FromType(typeof(Notifications.VoipNotificationForegroundService))));
                new Intent(Application.Context, Java.Lang.Class.FromType(typeof(Notifications.VoipNotificationForegroundService))).Dispose();
            }
            catch (Exception e)
            {
                logger.Error("RequestSystemToEndCall: Exception while ending call " + e.Message);
            }

            // The event is replaced before UserInitiatedEndCall is raised, so a listener that
            // calls SignalEndCallCanContinue synchronously sets this new event.
            _continueEndCallSignal = new AutoResetEvent(false);
            UserInitiatedEndCall?.Raise(EventArgs.Empty);
            logger.Debug("EndCallAsync, Waiting for signal to continue ending the call");
            // Deliberately not awaited. If not connected, it sets the event before the wait below
            // starts, so WaitOne returns at once; if connected, it sets the event after 5000 ms.
            EndCallTimeoutAsync();
            // The blocking wait runs on a pool thread. ConfigureAwait(true) then resumes on the
            // captured context, so the IsConnected events and the completion handler run there.
            await Task.Run(() => { _continueEndCallSignal.WaitOne(); }).ConfigureAwait(true);
            logger.Debug("EndCallAsync, got signal to continue ending the call");
            this.IsConnected = false;
            PropertyChanged?.Invoke(this, null);
            completionHandler?.Invoke(true);
        }

        /// <summary>
        /// Asks the telephony system to end the call, then starts EndCallAsync without awaiting it,
        /// so this method returns at that call's first await.
        /// </summary>
        public void RequestSystemToEndCall()
        {
            logger.Trace("RequestSystemToEndCall");

            if (!IsInCall())
            {
                logger.Warn("RequestSystemToEndCall: ActiveCall == null (WARNING)");

                return;
            }

            try
            {
                // Unmuting first keeps the microphone from staying muted after the call ends.
                RequestSystemToMuteMicrophone(false);

                TelecomManager tm = GetTelecomManager();
                // On API 26 and 27 (O and OMr1) the manager is only disposed and EndCall is not
                // called. GetTelecomManager returns null when the AnswerPhoneCalls permission is
                // missing, which makes both branches do nothing.
                if (Android.OS.Build.VERSION.SdkInt == BuildVersionCodes.O || Android.OS.Build.VERSION.SdkInt == BuildVersionCodes.OMr1)
                {
                    tm?.Dispose();
                }
                else
                {
                    tm?.EndCall();
                }
            }
            catch (System.Exception e)
            {
                logger.Error("RequestSystemToEndCall: Exception while ending call " + e.Message);
            }

            EndCallAsync(null);
        }

        /// <summary>
        /// Has no effect outside a call. Within a call it switches the audio mode to InCall before
        /// muting or unmuting, and any exception is logged.
        /// </summary>
        public void RequestSystemToMuteMicrophone(bool muted)
        {
            logger.Error("RequestSystemToMuteMicrophone: muted = {0}", muted);

            if (!IsInCall())
            {
                logger.Warn("RequestSystemToMuteMicrophone: ActiveCall == null (WARNING)");

                return;
            }

            try
            {
                AudioManager audioDevice = (AudioManager)Application.Context.GetSystemService(Context.AudioService);
                audioDevice.Mode = Mode.InCall;
                audioDevice.MicrophoneMute = muted;
            }
            catch (System.Exception e)
            {
                logger.Error("RequestSystemToMuteMicrophone Exception : " + e.Message);
            }
        }

        /// <summary>
        /// Refuses with false when the manager is already connected and not connecting. Otherwise
        /// it restarts app state and device discovery, stops the ringing service, reports success
        /// and then shows the live assistance screen.
        /// </summary>
        public void AnswerCall(VoipCallInfo callInfo, ActiveCallbackDelegate completionHandler)
        {
            logger.Info("AnswerCall");

            if (!IsConnecting && IsConnected)
            {
                logger.Warn("Return: AnswerCall, Already Connected which means already in a call");
                completionHandler.Invoke(false);
                return;
            }

            var appStateManager = Mvx.GetSingleton<IAppStateManager>();
            logger.Warn("AnswerCall: Invoking appStateManager.OnStart()");
            appStateManager.OnStart();

            Mvx.GetSingleton<IConnectionManager>().ResumeDiscovery();

            DeviceStoppedRinging?.Raise(EventArgs.Empty);

            Intent intent = new Intent(Android.Content.Intent.ActionCloseSystemDialogs);
            Application.Context.SendBroadcast(intent);
            Application.Context.StopService(new Intent(Application.Context, Java.Lang.Class.FromType(typeof(Notifications.VoipNotificationForegroundService))));
            new Intent(Application.Context, Java.Lang.Class.FromType(typeof(Notifications.VoipNotificationForegroundService))).Dispose();
            // Each setter raises its own event, so listeners see StartingConnectionChanged twice
            // and then ConnectedChanged, in that order.
            IsConnecting = true;

            IsConnecting = false;
            IsConnected = true;

            // The handler runs before navigation, so callers see success even if the screen cannot
            // be shown afterwards.
            completionHandler?.Invoke(true);

            PresentLiveSupportActivity(callInfo);
        }

        public void ClearActiveCall()
        {
            this.ActiveCall = null;
        }

        /// <summary>
        /// Releases EndCallAsync when no explicit signal arrives. The wait happens only while
        /// connected; otherwise the release is immediate.
        /// </summary>
        private async Task EndCallTimeoutAsync()
        {
            logger.Debug("EndCallTimeoutAsync, Waiting");

            // Why timeout?
            // If commandresponse for session_end was not received then we will atleast 
            // disconnect the call after SESSION_END_TIMEOUT
            if (IsConnected)
                await Task.Delay(5000);
            logger.Debug("EndCallTimeoutAsync, Timeout");
            // A second Set, from both a listener and this timeout, only leaves the event signaled
            // until the next EndCallAsync replaces it.
            _continueEndCallSignal.Set();
        }

        /// <summary>
        /// Closes any live assistance or basic info screen first, then navigates with the call's
        /// payload values. This requires callInfo.Payload to be non-null.
        /// </summary>
        private void PresentLiveSupportActivity(VoipCallInfo callInfo)
        {
            CloseViewModelsIfOpen();

            var showLiveAssisanceViewModelResult = NavigationHelper.ShowViewModel<LiveAssistanceViewModel>(
                new MvvmCross.Core.ViewModels.MvxBundle(new Dictionary<string, string>()
                {
                    {
                        "SessionID",
                        callInfo.Payload.SessionId
                    },
                    {
                        "TokenID",
                        callInfo.Payload.TokenId
                    },
                    {
                        "ApiKey",
                        callInfo.Payload.ApiKey
                    },
                    {
                        "CallID",
                        callInfo.CallID.ToString()
                    },
                    {
                        "CallerName",
                        callInfo.Payload.CallerName
                    }
                }));

            if (!showLiveAssisanceViewModelResult)
            {
                logger.Info("PresentLiveSupportActivity, Unable to show LiveSupportActivity.");
            }
        }

        /// <summary>
        /// Without a TelecomManager (no service or no AnswerPhoneCalls permission) nothing changes.
        /// If ActiveCall or the current connection is null, the resulting exception is logged and
        /// the remaining steps are skipped.
        /// </summary>
        public void RequestSystemToAnswerCall()
        {
            logger.Trace("RequestSystemToAnswerCall");

            TelecomManager tm = this.GetTelecomManager();
            if (tm == null)
            {
                logger.Error("Telecom Manager is null, May be permissions not granted");
                return;
            }

            try
            {
                // The acceptance time is recorded before the system accepts, so it is set even if
                // AcceptRingingCall later throws.
                this.ActiveCall.Accepted = DateTime.Now;

                tm.AcceptRingingCall();

                // Moves the self-managed connection created by VoipCallConnectionService out of
                // its initializing state.
                VoipCallConnectionService.CurrentVoipCallConnection.SetActive();
            }
            catch (System.Exception e)
            {
                logger.Error("RequestSystemToAnswerCall Exception : " + e.Message);
            }
        }

        /// <summary>
        /// Returns null unless the service exists and AnswerPhoneCalls is granted, so callers can
        /// treat null as "cannot control calls".
        /// </summary>
        private TelecomManager GetTelecomManager()
        {
            TelecomManager tm = (TelecomManager)Application.Context.GetSystemService(Context.TelecomService);

            if (tm != null &&
                ContextCompat.CheckSelfPermission(Application.Context, Manifest.Permission.AnswerPhoneCalls) == Permission.Granted)
            {
                return tm;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// An open live assistance screen that has not reached its end view takes priority.
        /// Otherwise, when IsBound is set, the view model registered under BasicInfoViewModelId is
        /// closed.
        /// </summary>
        void CloseViewModelsIfOpen()
        {
            if (LiveAssistanceViewModel != null && !LiveAssistanceViewModel.DidNavigateToEndView)
            {
                logger.Error("Closing LiveAssistanceViewModel");
                LiveAssistanceViewModel.LiveSupportVMClose(true);
            }
            else if(IsBound)
            {
                try
                {
                    // Throws KeyNotFoundException when no state is registered for the id, for
                    // example the default Guid set in the constructor; that case is logged below.
                    var currentViewModel = Mvx.GetSingleton<TAStateManager>()[BasicInfoViewModelId].ViewModel;
                    if(currentViewModel is BasicInfoPageViewModel)
                    {
                        BasicInfoPageViewModel currentVM = currentViewModel as BasicInfoPageViewModel;

                        // The session-ended and general-error screens get CloseThis set to false
                        // before OnClose; every other basic info page just has OnClose called.
                        if (currentVM is SessionEndedViewModel sessionEVM)
                        {
                            sessionEVM.CloseThis = false;
                            sessionEVM.OnClose();
                        }
                        else if (currentVM is GeneralErrorViewModel generalErrorVM)
                        {
                            generalErrorVM.CloseThis = false;
                            generalErrorVM.OnClose();
                        }
                        else
                        {
                            currentVM.OnClose();
                        }
                    }
                }
                catch (KeyNotFoundException e)
                {
                    logger.Error("CloseViewModelsIfOpen Exception : " + e.ToString());
                }
            }
        }

        /// <summary>
        /// Releases a pending EndCallAsync. If none is waiting, the signal stays set only until the
        /// next EndCallAsync replaces the event.
        /// </summary>
        public void SignalEndCallCanContinue()
        {
            _continueEndCallSignal.Set();
        }
    }
}
