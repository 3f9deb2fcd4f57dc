/*
 * Runs one accepted live-assistance call from start to teardown, joining the voip manager, the
 * video call manager, a remote fitting state machine, a chat message receiver and local
 * notifications. InitFromBundle reads the session ids and starts StartCallIfAllowed in the
 * background. That method reports the acceptance to the cloud, then connects the video session and
 * checks VoIP permissions before the call is answered and published. Once connected, events from
 * the state machine, the chat receiver and the video call manager update LiveAssistanceUI, the
 * chat history and the audio route. Failures, hang-ups and session ends all go through
 * TearDownProxyConnectionAsync, which unsubscribes everything, ends the session and navigates to
 * an end view at most once.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Common;
using Common.Logging;
using Gandalf.Classes;
using Gandalf.Common;
using Gandalf.Extensions;
using Gandalf.Helpers;
using Gandalf.Managers;
using Gandalf.Managers.VoipManager;
using Model.Managers;
using Gandalf.OpenTok;
using Gandalf.OpenTok.RemoteDevice;
using Gandalf.OpenTok.SignalProtocol;
using Persistence;
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform;
using Plugin.DeviceInfo;
using CyveZo.App.Tracking;
using CyveZo.App.Tracking.Extensions;
using CyveZo.App.Tracking.Gandalf.Events;
using CyveZo.XPlatform.CloudCommonData;
using Xamarin.Essentials;

namespace Gandalf.ViewModels.OpenTok
{
    /// <summary>
    /// One instance covers one call. It registers itself as the voip manager's
    /// LiveAssistanceViewModel, and puts itself into TAStateManager entries so that the chat view
    /// and the end views it opens can reach it again by id.
    /// </summary>
    public class LiveAssistanceViewModel : BaseViewModel
    {
        #region Private fields

        /// <summary>
        /// Opaque stream object supplied by the video call manager; the UI binds to it through
        /// LocalCameraStream.
        /// </summary>
        private object _localCameraStream;
        private object _remoteCameraStream;
        /// <summary>
        /// Set once by ShowEndViewAsync so that teardown, which several events can start, navigates
        /// to an end view at most once per instance.
        /// </summary>
        private bool closing;
        /// <summary>
        /// Filled by both the sent and received chat handlers and handed by reference to the chat
        /// view; cleared and set to null during teardown, after the chat handlers are detached.
        /// </summary>
        private List<ChatMessage> _chatMessagesHistory = new List<ChatMessage>();
        /// <summary>
        /// Becomes true only after the video session connects; until then LoadChatCommand does
        /// nothing.
        /// </summary>
        private bool _didConnect;
        /// <summary>
        /// Key of the chat view model's TAStateManager entry, used by CloseChatView to find the
        /// view model to close.
        /// </summary>
        private Guid _chatViewModelId;
        private readonly MvxInteraction _callEndedInteraction = new MvxInteraction();
        /// <summary>
        /// Lets CloseConfirmEndCallDialog close the shared dialog only while this view's hang-up
        /// confirmation is showing.
        /// </summary>
        private bool _closingDialogIsVisible;

        private readonly ITracker _tracker;
        public IVideoCallManager _videoCallManager;
        /// <summary>
        /// Set true when the chat view is opened and false in CloseChatView; it keeps a second chat
        /// view from opening and decides whether a received message shows the in-call info dialog.
        /// </summary>
        public bool IsChatViewOpen;
        private readonly ICrossPlatformPermissions _crossPlatformPermissions;
        private readonly IVoipManager _voipManager;
        private readonly IVoipCloudWrapper _voipCloudWrapper;
        private readonly Gandalf.Classes.ILocalNotification _localNotification;
        protected readonly IAppStateManager _appStateManager;
        private readonly TAStateManager _stateManager;
        private readonly Model.IHearingModel _hearingModel;
        private Model.IHearingSystem _hearingSystem;
        private readonly INetworkMonitor _networkMonitor;
        private readonly Persistence.IPersistenceManager _persistenceManager;
        /// <summary>
        /// Null until StartVideoCall connects and null again after teardown, so every handler that
        /// uses it either checks for null or runs only while it exists.
        /// </summary>
        private RemoteFittingFlowStateMachine _remoteFittingFlowStateMachine;
        /// <summary>
        /// Most recent audio status of the remote (HCP) subscriber, updated on every subscriber
        /// audio change.
        /// </summary>
        private AudioStatus _hcpAudioStatus;
        /// <summary>
        /// Copy of _hcpAudioStatus taken each time RouteAudio runs; the subscriber audio handler
        /// compares against it to spot a change to DefinitelyUnmuted since the last routing.
        /// </summary>
        private AudioStatus _hcpAudioStatusWhenAudioWasRouted;
        private IVoipAudioManager _voipAudioManager;
        /// <summary>
        /// Computed once in the constructor and left false when no direct streaming manager is
        /// injected.
        /// </summary>
        private bool _isASHASystem;
        /// <summary>
        /// Cancelled by the hang-up dialog's OK button; its token is passed to the background tasks
        /// that start the call.
        /// </summary>
        private CancellationTokenSource _startCallCancellationTokenSource;
        private CancellationToken _startCallCancellationToken;
        /// <summary>
        /// Set by LiveSupportVMClose(true) so that a later NavigateToEndViewAsync returns without
        /// showing an end view.
        /// </summary>
        private bool _abortNavigateToEndViewAsync;

        // From OpenTok
        private string _sessionId;
        private string _tokenId;
        private string _apiKey;
        private string _callId;
        /// <summary>
        /// Read from the bundle; when true, CheckPermissionsMandatoryForVoip may prompt for
        /// permissions even if the voip manager reports no active call.
        /// </summary>
        private bool _fakeIsInCall;
        private string _callerName;
        private VoipCallInfo _callInfo;
        /// <summary>
        /// Makes the Android route back to HI happen once per remote stream; OnRemoteStreamCreated
        /// resets it.
        /// </summary>
        private bool _isASHAWorkAroundDone;

        #endregion

        #region Public properties

        private static readonly ILogger logger = LogProvider.LogManager.GetLogger<LiveAssistanceViewModel>();

        public string SessionID { get { return _sessionId; } }
        public string TokenID { get { return _tokenId; } }
        public string ApiKey { get { return _apiKey; } }
        public string CallID { get { return _callId; } }
        /// <summary>
        /// Set only after NavigateToEndViewAsync has shown one of the end views.
        /// </summary>
        public bool DidNavigateToEndView { get; internal set; }

        LiveAssistanceUIViewModel liveAssistanceUI;
        public LiveAssistanceUIViewModel LiveAssistanceUI
        {
            get { return liveAssistanceUI; }
            set { SetProperty(ref liveAssistanceUI, value); }
        }

        private IMessageReceiver ChatMessageReceiver { get; set; }

        public IMvxInteraction CallEndedInteraction { get { return _callEndedInteraction; } }

        public object LocalCameraStream
        {
            // While video is disabled the getter returns null and the stored stream is kept, so
            // re-enabling video shows the same stream again once OnVideoSubscriptionChanged makes
            // the binding re-read.
            get
            {
                if (VideoDisabled)
                {
                    return null;
                }
                return _localCameraStream;
            }

            set
            {
                logger.Trace($"LocalCameraStream is {value}");
                SetProperty(ref _localCameraStream, value);
            }
        }

        public object RemoteCameraStream
        {
            get
            {
                return _remoteCameraStream;
            }

            set
            {
                logger.Trace($"RemoteCameraStream is {value}");
                SetProperty(ref _remoteCameraStream, value);
            }
        }

        private bool _audioDisabled;
        public bool AudioDisabled
        {
            get { return _audioDisabled; }
            // The setter pushes the publishing state to the video call manager on every
            // assignment, even when the value is unchanged.
            set
            {
                SetProperty(ref _audioDisabled, value);
                // The status carries "on" flags, so they are the inverse of the disabled flags;
                // for example AudioDisabled true with VideoDisabled false gives
                // HIUserStatus(false, true), which stops audio publishing and keeps video
                // publishing.
                UpdateHIUserStatus(new HIUserStatus(!_audioDisabled, !VideoDisabled));
            }
        }

        private bool _isAllMessagesRead;
        public bool IsAllMessagesRead
        {
            get { return _isAllMessagesRead; }
            set
            {
                SetProperty(ref _isAllMessagesRead, value);
            }
        }

        private bool _videoDisabled;
        public bool VideoDisabled
        {
            get { return _videoDisabled; }
            set
            {
                // The stream properties are raised again first, so the local preview binding sees
                // LocalCameraStream become null or come back before the publishing flags change.
                SetProperty(ref _videoDisabled, value);
                OnVideoSubscriptionChanged();
                UpdateHIUserStatus(new HIUserStatus(!AudioDisabled, !_videoDisabled));
            }
        }

        /// <summary>
        /// Set by the lock and unlock commands; while true, VoIP permission prompts are put off
        /// until the device is unlocked.
        /// </summary>
        public bool DeviceLocked { get; set; }

        #endregion

        #region Commands

        public IMvxCommand CloseViewCommand { get; private set; }
        public IMvxCommand DeviceUnlockedCommand { get; private set; }
        public IMvxCommand DeviceLockedCommand { get; private set; }
        public IMvxCommand MutedChangedCommand { get; private set; }
        public IMvxCommand VideoChangedCommand { get; private set; }
        public IMvxCommand LoadChatCommand { get; private set; }
        public IMvxCommand ShowClosingDialogCommand { get; private set; }
        public IMvxCommand AudioRouteDidChangeToHICommand { get; private set; }

        #endregion

        #region Public events

        public event EventHandler EndVoipCall;

        #endregion

        public LiveAssistanceViewModel(ITracker tracker, IVideoCallManager videoCallManager, ICrossPlatformPermissions crossPlatformPermissions,
            IVoipManager voipManager, Gandalf.Classes.ILocalNotification localNotification, TAStateManager stateManager, IAppStateManager appStateManager,
            Model.IHearingModel hearingModel, Cloud.ICloudManager cloudManager, IVoipCloudWrapper voipCloudWrapper, INetworkMonitor networkMonitor,
            IPersistenceManager persistenceManager, IDirectStreamingManager directStreamingManager = null)
        {
            // Every dependency except networkMonitor and directStreamingManager is required and
            // causes ArgumentNullException when null.
            _tracker = tracker ?? throw new ArgumentNullException(nameof(tracker));
            _videoCallManager = videoCallManager ?? throw new ArgumentNullException(nameof(videoCallManager));
            _crossPlatformPermissions = crossPlatformPermissions ?? throw new ArgumentNullException(nameof(crossPlatformPermissions));
            _voipManager = voipManager ?? throw new ArgumentNullException(nameof(voipManager));
            _localNotification = localNotification ?? throw new ArgumentNullException(nameof(localNotification));
            _stateManager = stateManager ?? throw new ArgumentNullException(nameof(stateManager));
            _appStateManager = appStateManager ?? throw new ArgumentNullException(nameof(appStateManager));
            _voipCloudWrapper = voipCloudWrapper ?? throw new ArgumentNullException(nameof(voipCloudWrapper));
            _hearingModel = hearingModel ?? throw new ArgumentNullException(nameof(hearingModel));
            _persistenceManager = persistenceManager ?? throw new ArgumentNullException(nameof(persistenceManager));
            _networkMonitor = networkMonitor;

            // A close from the view tears down with errorHappened false, so it ends on
            // SessionEndedViewModel unless the state machine is in SharingBle at that moment.
            CloseViewCommand = new MvxAsyncCommand(() => { return TearDownProxyConnectionAsync(); });
            DeviceUnlockedCommand = new MvxCommand(HandleDeviceUnlockedCommand);
            DeviceLockedCommand = new MvxCommand(HandleDeviceLockedCommand);
            MutedChangedCommand = new MvxCommand(HandleMutedChangedCommand);
            VideoChangedCommand = new MvxCommand(HandleVideoChangedCommand);
            LoadChatCommand = new MvxCommand(HandleLoadChatCommand);
            ShowClosingDialogCommand = new MvxCommand(HandleShowClosingDialogCommand);
            AudioRouteDidChangeToHICommand = new MvxCommand(HandleAudioRouteDidChangeToHICommand);

            // The UI sub-model holds the dialog, spinner and progress state that the handlers
            // below change before raising LiveAssistanceUI.
            LiveAssistanceUI = new LiveAssistanceUIViewModel(_hearingModel);
            RaisePropertyChanged(() => LiveAssistanceUI);

            // These three subscriptions are removed again in TearDownProxyConnectionAsync.
            _voipManager.PropertyChanged += VoipCallManager_PropertyChanged;
            _voipManager.UserInitiatedEndCall += VoipCallManager_UserInitiatedEndCall;
            _appStateManager.AppStateChanged += AppStateManager_AppStateChanged;

            closing = false;
            // Marks the voip manager as bound to a view model; LiveSupportVMClose sets it back to
            // false.
            _voipManager.IsBound = true;
            IsAllMessagesRead = true;

            // Both the cloud manager and its Register member are optional here; if either is null
            // the call is not reported.
            cloudManager?.Register?.LiveAssistCallReceived();

            if (directStreamingManager != null)
            {
                // All three checks must pass for the system to be treated as an ASHA system, which
                // enables the Android audio routing handling in the route and stream handlers.
                _isASHASystem = directStreamingManager.IsMobileDeviceSupportingStreaming() && directStreamingManager.IsHearingSystemSupportingStreaming()
                             && directStreamingManager.IsHearingAidsBondedAsAsha();
            }

            // Resolved from the container rather than injected; teardown detaches the route
            // handler, disposes the manager and sets the field to null.
            _voipAudioManager = Mvx.Resolve<IVoipAudioManager>();
            _voipAudioManager.VoipAudioRouteChanged += VoipAudioManager_VoipAudioRouteChanged;

            _startCallCancellationTokenSource = new CancellationTokenSource();
            _startCallCancellationToken = _startCallCancellationTokenSource.Token;
            _startCallCancellationToken.ThrowIfCancellationRequested();
            // This back-reference stays until the finalizer runs, which clears it only if no newer
            // instance has replaced it.
            _voipManager.LiveAssistanceViewModel = this;
        }

        /// <summary>
        /// The finalizer clears the back-reference on the voip manager when it still points to this instance.
        /// </summary>
        ~LiveAssistanceViewModel()
        {
            // The check keeps a finalizer that runs late from clearing a reference that a newer
            // view model has set.
            if (ReferenceEquals(_voipManager.LiveAssistanceViewModel, this))
            {
                _voipManager.LiveAssistanceViewModel = null;
            }
        }

        void VoipCallManager_UserInitiatedEndCall(object sender, EventArgs e)
        {
            // Before the video session connects there is no state machine, so the voip manager may
            // end the call at once; otherwise the state machine decides and later raises
            // ReadyToEndCall, which sends the same signal.
            if (_remoteFittingFlowStateMachine == null)
            {
                _voipManager.SignalEndCallCanContinue();
            }
            else
            {
                _remoteFittingFlowStateMachine.InformUserInitiatedEndCall();
            }
        }

        void VoipCallManager_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Any property change on the voip manager re-checks both connection and mute state,
            // not only the property that changed.
            var voipCallManager = sender as IVoipManager;

            if (!voipCallManager.IsConnected)
            {
                // Not awaited; teardown's closing flag keeps repeated notifications after the
                // disconnect from navigating again.
                TearDownProxyConnectionAsync();
                _tracker.GetEvent<ILiveAssistanceEvent>().SessionWillEnd("VoipManagerNotConnectedToCall");
            }

            // Mirrors a mute changed from outside this view, for example from the system call UI;
            // setting AudioDisabled also updates audio publishing.
            if (voipCallManager.IsMicrophoneMuted != AudioDisabled)
            {
                AudioDisabled = voipCallManager.IsMicrophoneMuted;
            }
        }

        protected override void InitFromBundle(IMvxBundle parameters)
        {
            base.InitFromBundle(parameters);

            // A missing key leaves the matching field null; the session ids are later passed to
            // SessionIDs as they are.
            if (parameters != null && parameters.Data != null)
            {
                parameters.Data.TryGetValue(nameof(SessionID), out _sessionId);
                parameters.Data.TryGetValue(nameof(TokenID), out _tokenId);
                parameters.Data.TryGetValue(nameof(ApiKey), out _apiKey);
                parameters.Data.TryGetValue(nameof(CallID), out _callId);
                parameters.Data.TryGetValue("IsLooping", out string isLooping);
                parameters.Data.TryGetValue("FakeIsInCall", out string fakeIsInCall);
                parameters.Data.TryGetValue("CallerName", out _callerName);

                // Convert.ToBoolean accepts "true" or "false" in any letter case and throws
                // FormatException for other text; a missing key turns loop testing off.
                _videoCallManager.WebRTCFactory.LoopTesting = (isLooping != null) && Convert.ToBoolean(isLooping);
                _fakeIsInCall = fakeIsInCall != null && Convert.ToBoolean(fakeIsInCall);
            }

            // Not awaited, so navigation to this view finishes while the call is set up on the
            // thread pool.
            Task.Run(StartCallIfAllowed, _startCallCancellationToken);
        }

        async Task StartCallIfAllowed()
        {
            try
            {
                logger.Debug("StartCallIfAllowed");
                // The cloud must confirm the acceptance before any video work starts; a false
                // result ends the system call without touching the video session.
                var reportSucceeded = await _voipCloudWrapper.ReportCallAcceptedAsync(_voipManager.ActiveCall);

                if (!reportSucceeded)
                {
                    _tracker.GetEvent<ILiveAssistanceEvent>().NoResponseForCallAcceptedReceived();

                    _voipManager.RequestSystemToEndCall();

                    return;
                }

                // ContinueWith without options runs the permission check after StartVideoCall
                // completes, whether it connected, failed or threw.
                Task.Run(StartVideoCall, _startCallCancellationToken)
                    .ContinueWith(previousTask => CheckPermissionsMandatoryForVoip(), _startCallCancellationToken);
            }
            catch (TaskCanceledException)
            {
                logger.Trace("StartCallIfAllowed TaskCanceledException occured. Tearing down proxy connection.");
                // Reached when the acceptance report is cancelled; teardown runs with
                // errorHappened false.
                TearDownProxyConnectionAsync();
            }
        }

        async Task CheckPermissionsMandatoryForVoip()
        {
            var permissionStatus = await _crossPlatformPermissions.VoipPermissionStatusAsync();

            // With permissions granted the system call is answered and publishing starts once the
            // session is connected.
            if (permissionStatus == PermissionStatus.Granted)
            {
                _voipManager.RequestSystemToAnswerCall();

                PublishWhenConnected();
            }
            else if (!DeviceLocked && (_fakeIsInCall || _voipManager.IsInCall()))
            {
                RequestPermissionsMandatoryForVoip();
            }
            else
            {
                // A postponed request is retried by HandleDeviceUnlockedCommand when the device is
                // unlocked.
                logger.Trace("Permission request postponed ");
            }
        }

        void HandleDeviceUnlockedCommand()
        {
            DeviceLocked = false;

            // Not awaited; it prompts only if the call is still active and permissions are still
            // missing.
            HandleCheckRequestVoipPermissions();
        }

        void HandleDeviceLockedCommand()
        {
            DeviceLocked = true;
        }

        void HandleMutedChangedCommand()
        {
            // The flag is flipped first so that the system mute request and the tracking event
            // both get the new value.
            AudioDisabled = !AudioDisabled;
            _voipManager?.RequestSystemToMuteMicrophone(AudioDisabled);
            _tracker.GetEvent<ILiveAssistanceEvent>().SessionAudioChanged(AudioDisabled);

            // The info dialog appears only when muting; unmuting gives no message.
            if (AudioDisabled)
            {
                LiveAssistanceUI.InfoDialogLabel.Text = new StringsIds("LiveAssistanceMessageMute");
                LiveAssistanceUI.IsShowInfoDialog = true;
                RaisePropertyChanged(() => LiveAssistanceUI);
            }
        }

        void HandleVideoChangedCommand()
        {
            VideoDisabled = !VideoDisabled;
            _tracker.GetEvent<ILiveAssistanceEvent>().SessionVideoChanged(VideoDisabled);
        }

        void HandleLoadChatCommand()
        {
            // Chat is available only after a successful connection, and only one chat view at a
            // time.
            if (_didConnect && !IsChatViewOpen)
            {
                _chatViewModelId = Guid.NewGuid();
                // Two state entries are made: one the chat view model takes as its own id, and one
                // that carries this instance so the chat view model can call back into it.
                var chatViewModelData = _stateManager.StartNew(_chatViewModelId);
                // Create a new Id for transfer to Chat VM
                var liveAssistanceViewModelData = _stateManager.StartNew(Guid.NewGuid());
                liveAssistanceViewModelData.ViewModel = this;
                var arguments = new ChatParameter
                {
                    ChatMessages = _chatMessagesHistory,
                    CallerName = _callerName,
                    ChatViewModel = new TAInitArguments { Id = chatViewModelData.Id },
                    LiveAssistanceViewModel = new TAInitArguments { Id = liveAssistanceViewModelData.Id },
                };
                // Opening chat counts every message as read, which clears the unread indicator set
                // by ChatMessageReceiver_MessageReceived.
                IsChatViewOpen = true;
                IsAllMessagesRead = true;
                this.ShowViewModel<ChatViewModel, ChatParameter>(arguments);

                _tracker.GetEvent<ILiveAssistanceEvent>().SessionChatStarted();
            }
        }

        void HandleShowClosingDialogCommand()
        {
            // "Don't hang up" only hides the dialog and records the choice.
            var cancelButton = new MvxCommand(() =>
            {
                _closingDialogIsVisible = false;
                _tracker.GetEvent<ILiveAssistanceEvent>().SessionHangup(false);
            });

            // Hang-up raises EndVoipCall for the subscriber to end the call, and cancels the
            // start-call token so background start-up tasks that have not begun yet are dropped.
            var okButton = new MvxCommand(() =>
            {
                _closingDialogIsVisible = false;
                EndVoipCall.Raise(this, EventArgs.Empty);
                _tracker.GetEvent<ILiveAssistanceEvent>().SessionHangup(true);
                _startCallCancellationTokenSource.Cancel();
            });

            var buttons = new DialogButtonViewModel[]
            {
                DialogViewModelInitArguments.CreateDefaultButton(new StringsIds("LiveAssistanceMessageDontHangUp"), cancelButton, true),
                DialogViewModelInitArguments.CreateDefaultButton(new StringsIds("LiveAssistanceMessageHangUp"), okButton, true)
            };
            // Set before showing so CloseConfirmEndCallDialog can close the dialog while it is
            // open; both buttons set it back to false.
            _closingDialogIsVisible = true;
            DialogViewModel.ShowDialog(new StringsIds("LiveAssistanceMessageSure"), new StringsIds("LiveAssistanceMessageUpdated"), buttons, UITestIDs.DialogBoxAreYouSure);
        }

        async Task HandleCheckRequestVoipPermissions()
        {
            // Nothing is asked while locked or after the call has ended; an unlock with no active
            // call does nothing.
            if (DeviceLocked || !_voipManager.IsInCall())
            {
                return;
            }

            var permissionStatus = await _crossPlatformPermissions.VoipPermissionStatusAsync();

            if (permissionStatus != PermissionStatus.Granted)
            {
                RequestPermissionsMandatoryForVoip();
            }
        }

        void RequestPermissionsMandatoryForVoip()
        {
            // Both onboarding settings are written before the request so the permission helper is
            // allowed to show the native dialog here.
            _persistenceManager.SetUserSetting("settings.onboarding.AskPermissionAllowed", false);
            _persistenceManager.SetUserSetting("settings.onboarding.NativePermissionDialogAllowed", true);
            _crossPlatformPermissions.RequestPermissionsMandatoryForVoip(false, permissionStatus =>
            {
                // Same outcome as the granted branch of CheckPermissionsMandatoryForVoip: answer
                // the system call and start publishing.
                if (permissionStatus == PermissionStatus.Granted)
                {
                    _voipManager.RequestSystemToAnswerCall();

                    PublishWhenConnected();
                }
                else
                {
                    _tracker.GetEvent<ILiveAssistanceEvent>().SessionWillEnd("MissingRequiredPermissions");
                    // Missing permissions end the call with the error flag, which leads to
                    // GeneralErrorViewModel.
                    TearDownProxyConnectionAsync(true);
                }
            });
        }

        #region Private methods

        public async Task<ConnectionResponse> GetConnectionResponse(SessionIDs sessionIds)
        {
            // Removing first keeps repeated calls from attaching the video handlers twice, since
            // removing a handler that is not attached does nothing.
            RemoveListeners();
            SubscribeToListeners();

            return await _videoCallManager.InitNewSession(sessionIds);
        }

        void VoipAudioManager_VoipAudioRouteChanged(object sender, VoipAudioRoute e)
        {
            // Any route change to HI goes through the same check as the view's command, which
            // sends audio back to the speaker while BLE sharing is in progress.
            if (e == VoipAudioRoute.HI)
            {
                HandleAudioRouteDidChangeToHICommand();
            }
            else if (Xamarin.Essentials.DeviceInfo.Platform == Xamarin.Essentials.DevicePlatform.Android)
            {
                // On Android with an ASHA system, the first change away from HI outside BLE
                // sharing routes audio back to HI once; the flag stays set until the next remote
                // stream is created.
                if (_isASHASystem && _remoteFittingFlowStateMachine?.State != RemoteFittingFlowStateMachine.RemoteFittingFlowState.SharingBle && !_isASHAWorkAroundDone)
                {
                    _isASHAWorkAroundDone = true;
                    RouteAudio(VoipAudioRoute.HI);
                }
            }
        }

        void HandleAudioRouteDidChangeToHICommand()
        {
            if (_remoteFittingFlowStateMachine?.State == RemoteFittingFlowStateMachine.RemoteFittingFlowState.SharingBle)
            {
                RouteAudio(VoipAudioRoute.Speaker);
            }
        }

        void RouteAudio(VoipAudioRoute audioRoute)
        {
            // The snapshot lets VideoCallManager_OnSubscriberAudioStatusChanged tell whether the
            // remote side has become unmuted since this routing.
            _hcpAudioStatusWhenAudioWasRouted = _hcpAudioStatus;
            switch (audioRoute)
            {
                case VoipAudioRoute.Speaker:
                    // After teardown the audio manager is null and routing does nothing.
                    _voipAudioManager?.RouteAudio(VoipAudioRoute.Speaker);
                    break;
                case VoipAudioRoute.HI:
                    _voipAudioManager?.RouteAudio(VoipAudioRoute.HI);
                    break;
            }
        }

        public void UpdateHIUserStatus(HIUserStatus hiUserStatus)
        {
            // Applies the status straight to the video call manager's publishing flags; it holds
            // no state of its own.
            logger.Trace($"UpdateHIUserStatus, hiUserStatus.IsAudioOn={hiUserStatus.IsAudioOn}, hiUserStatus.IsCameraOn={hiUserStatus.IsCameraOn}");
            _videoCallManager.IsAudioPublishingEnabled = hiUserStatus.IsAudioOn;
            _videoCallManager.IsVideoPublishingEnabled = hiUserStatus.IsCameraOn;
        }

        async Task StartVideoCall()
        {
            try
            {
                logger.Trace($"StartVideoCall");
                // Not awaited, so the share-video reminders run while the session connects.
                ShowShareVideoNotificationsAsync();
                var startTime = DateTime.Now;
                // The timing below measures only this connection step, in whole milliseconds.
                var connectionResponse = await GetConnectionResponse(new SessionIDs(_apiKey, _sessionId, _tokenId));
                logger.Debug($"Got opentok connectionResponse in {(long)DateTime.Now.Subtract(startTime).TotalMilliseconds} ms");
                // The network type and speeds are read at the moment of the result, so they
                // describe the network right after connecting.
                _tracker.GetEvent<ILiveAssistanceEvent>().SessionStarted(connectionResponse.DidConnect, connectionResponse.ConnectionIssue.Name(),
                                                                         _networkMonitor.GetNetworkType(), _networkMonitor.GetDownSpeed(), _networkMonitor.GetUpSpeed());

                if (!(connectionResponse.DidConnect))
                {
                    _tracker.GetEvent<ILiveAssistanceEvent>().SessionWillEnd("FailedToConnectToSession");
                    // A failed connection ends with the error flag and never creates the state
                    // machine or the chat receiver.
                    TearDownProxyConnectionAsync(true);
                    return;
                }

                _didConnect = true;
                // The state machine is built only after connecting, because the user-initiated end
                // and audio routing logic treat its presence as "session connected".
                _remoteFittingFlowStateMachine = Mvx.IocConstruct<RemoteFittingFlowStateMachine>();
                _remoteFittingFlowStateMachine.DidChangeStateEvent += RemoteFittingFlowStateMachine_HandleDidChangeStateEvent;
                _remoteFittingFlowStateMachine.WillChangeStateEvent += RemoteFittingFlowStateMachine_HandleWillChangeStateEvent;
                _remoteFittingFlowStateMachine.SaveProgressChanged += RemoteFittingFlowStateMachine_SaveProgressChanged;
                _remoteFittingFlowStateMachine.SaveCompleted += RemoteFittingFlowStateMachine_SaveCompleted;
                _remoteFittingFlowStateMachine.ReadyToEndCall += RemoteFittingFlowStateMachine_ReadyToEndCall;
                _remoteFittingFlowStateMachine.CalibrationStartedChanged += RemoteFittingFlowStateMachine_CalibrationStartedChanged;
                _remoteFittingFlowStateMachine.CalibrationInProgressChanged += RemoteFittingFlowStateMachine_CalibrationInProgressChanged;
                _remoteFittingFlowStateMachine.CalibrationEndedChanged += RemoteFittingFlowStateMachine_CalibrationEndedChanged;

                // The chat receiver listens on the chat data channel; it is subscribed to the
                // message central further down so it starts receiving messages.
                ChatMessageReceiver = new MessageReceiver(DataChannel.ChatMessage);
                ChatMessageReceiver.OnMessageSent += ChatMessageReceiver_MessageSent;
                ChatMessageReceiver.OnMessageReceived += ChatMessageReceiver_MessageReceived;

                _localNotification.OnLiveAssistanceChatMessageLocalNotificationTapped += _localNotification_OnLiveAssistanceChatMessageLocalNotificationTapped;

                _videoCallManager.MessageCentral?.Subscribe(ChatMessageReceiver);
                // Not awaited; the state machine sets up its own message receivers in the
                // background.
                _remoteFittingFlowStateMachine.SetupMessageReceiversAsync();

                // When the call's rendezvous service is suspended, the check for the remote side's
                // presence is skipped.
                if (!_voipManager.ActiveCall.SuspendRendezvousService)
                {
                    EndCallIfFswIsNotPresentAsync().FireAndForgetSafeAsync();
                }
            }
            catch (TaskCanceledException)
            {
                logger.Trace("StartVideoCall TaskCanceledException occured. Tearing down proxy connection.");
                // Reached when a step awaited here is cancelled; teardown runs with errorHappened
                // false.
                TearDownProxyConnectionAsync();
            }
        }

        async Task EndCallIfFswIsNotPresentAsync()
        {
            // Yielding returns control to StartVideoCall before the cloud query starts.
            await Task.Yield();
            var sessionStatus = await _voipCloudWrapper.GetSessionStatusAsync(_sessionId);
            // A disconnected remote side at this point ends the call with the error flag false, so
            // the user sees SessionEndedViewModel.
            if (sessionStatus.FSWConnectionStatus == TAFSWConnectionStatus.TAFSWDisconnected)
            {
                logger.Info("FSW disconnected before patient connected to OpenTok.");
                _tracker.GetEvent<ILiveAssistanceEvent>().SessionWillEnd("FSWNotInCall");
                TearDownProxyConnectionAsync();
            }
        }

        void RemoteFittingFlowStateMachine_ReadyToEndCall(object sender, EventArgs e)
        {
            // The second half of the hand-off started in VoipCallManager_UserInitiatedEndCall when
            // a state machine exists.
            _voipManager?.SignalEndCallCanContinue();
        }

        void RemoteFittingFlowStateMachine_SaveCompleted(object source, RemoteFittingActionInfoManager.ActionInfoSaveCompletedEventArgs e)
        {
            // The UI shows a save result; Success comes straight from the event.
            LiveAssistanceUI.RemoteFittingAction = RemoteFittingAction.RemoteSave;
            LiveAssistanceUI.InstallResult = e.Success;
            RaisePropertyChanged(() => LiveAssistanceUI);
        }

        void RemoteFittingFlowStateMachine_SaveProgressChanged(object source, RemoteFittingActionInfoManager.ActionInfoSaveProgressChangedEventArgs e)
        {
            LiveAssistanceUI.RemoteFittingAction = RemoteFittingAction.RemoteSave;
            // The event's progress is narrowed to float for the slider before the UI recomputes
            // its display for the current hearing system configuration.
            LiveAssistanceUI.InstallProgressSliderValue = (float)e.Progress;
            LiveAssistanceUI.UpdateProgress(LiveAssistanceUI.InstallProgressSliderValue, _hearingModel.CurrentHearingSystem.GetHearingSystemConfiguration());
            RaisePropertyChanged(() => LiveAssistanceUI);
        }

        void RemoteFittingFlowStateMachine_CalibrationEndedChanged(object source, RemoteFittingActionInfoManager.ActionInfoCalibrationEndedChangedEventArgs e)
        {
            LiveAssistanceUI.RemoteFittingAction = RemoteFittingAction.RemoteCalibration;
            // The load bar icons are set from the configuration in the event before the result is
            // shown.
            LiveAssistanceUI.SetLoadBarIcons(e.HearingSystemConfiguration);
            LiveAssistanceUI.InstallResult = e.Success;
            RaisePropertyChanged(() => LiveAssistanceUI);
        }

        void RemoteFittingFlowStateMachine_CalibrationInProgressChanged(object source, RemoteFittingActionInfoManager.ActionInfoCalibrationInProgressChangedEventArgs e)
        {
            LiveAssistanceUI.RemoteFittingAction = RemoteFittingAction.RemoteCalibration;
            // Calibration progress and its configuration come from the event itself, unlike save
            // progress, which reads the current hearing system.
            LiveAssistanceUI.InstallProgressSliderValue = e.CalibrationProgress;
            LiveAssistanceUI.UpdateProgress(LiveAssistanceUI.InstallProgressSliderValue, e.HearingSystemConfiguration);
            RaisePropertyChanged(() => LiveAssistanceUI);
        }

        void RemoteFittingFlowStateMachine_CalibrationStartedChanged(object source, RemoteFittingActionInfoManager.ActionInfoCalibrationStartedChangedEventArgs e)
        {
            LiveAssistanceUI.RemoteFittingAction = RemoteFittingAction.RemoteCalibration;
            // The slider starts at the event's start value rather than at zero.
            LiveAssistanceUI.InstallProgressSliderValue = e.StartValue;
            LiveAssistanceUI.UpdateProgress(LiveAssistanceUI.InstallProgressSliderValue, e.HearingSystemConfiguration);
            RaisePropertyChanged(() => LiveAssistanceUI);
        }

        public void ChatMessageReceiver_MessageSent(string message)
        {
            // Messages sent by the user are stored as deserialized, so only received messages get
            // their Sender replaced.
            var chatMessage = (ChatMessage)BaseSignalDeserializer.DeserializeSignal(DataChannel.ChatMessage, message);
            _chatMessagesHistory.Add(chatMessage);
        }

        void ChatMessageReceiver_MessageReceived(string source)
        {
            var chatMessage = (ChatMessage)BaseSignalDeserializer.DeserializeSignal(DataChannel.ChatMessage, source);
            // Received messages are marked with this fixed sender so the chat view can tell them
            // apart from the user's own.
            chatMessage.Sender = "fsw";
            _chatMessagesHistory.Add(chatMessage);

            if (!IsChatViewOpen)
            {
                // show dialog
                IsAllMessagesRead = false;
                LiveAssistanceUI.InfoDialogLabel.Text = new StringsIds("AWAITING_UX_TODO", chatMessage.Message);
                LiveAssistanceUI.IsShowInfoDialog = true;
                RaisePropertyChanged(() => LiveAssistanceUI);
            }

            // Outside the app a local notification is sent as well; a tap on it comes back through
            // the tapped handler below and opens chat.
            if (!_appStateManager.IsAppFocused)
            {
                var userInfo = new Dictionary<string,string>
                {
                    { "LiveAssistanceChatlNotificationIntentExtra", "LiveAssistanceChatlNotificationIntentExtra" }
                };

                _localNotification.SendLocalNotification(_callerName, null, chatMessage.Message, Gandalf.Classes.LocalNotificationIdentifier.LiveAssistanceChatMessage, true, userInfo);
            }
        }

        void _localNotification_OnLiveAssistanceChatMessageLocalNotificationTapped(object source, EventArgs e)
        {
            // A tap while chat is already open does nothing; HandleLoadChatCommand also requires a
            // connected session.
            if (!IsChatViewOpen)
            {
                HandleLoadChatCommand();
            }
        }

        void RemoteFittingFlowStateMachine_HandleDidChangeStateEvent(object source, StateChangedEventArgs e)
        {
            // When BLE sharing has ended and the user must restart the HI, audio goes back to the
            // HI.
            if (e.CurrentState == RemoteFittingFlowStateMachine.RemoteFittingFlowState.EndedSharingBleAwaitingUserToRebootHI)
            {
                RouteAudio(VoipAudioRoute.HI);
            }
        }

        void RemoteFittingFlowStateMachine_HandleWillChangeStateEvent(object source, StateChangedEventArgs e)
        {
            // Audio moves to the speaker as the state machine enters BLE sharing.
            if (e.CurrentState == RemoteFittingFlowStateMachine.RemoteFittingFlowState.SharingBle)
            {
                RouteAudio(VoipAudioRoute.Speaker);
            }

            if (e.CurrentState == RemoteFittingFlowStateMachine.RemoteFittingFlowState.EndedSharingBleAwaitingUserToRebootHI)
            {
                // The hang-up confirmation is closed before the state that waits for the HI
                // restart.
                CloseConfirmEndCallDialog();
            }
        }

        public void PublishWhenConnected()
        {
            logger.Trace("PublishWhenConnected");
            // The video call manager starts publishing once its session is connected.
            _videoCallManager.PublishWhenConnected();
        }

        public void CloseChatView()
        {
            if (IsChatViewOpen)
            {
                // Looks up the chat view model by the id stored when chat was opened and closes
                // that instance.
                Close(_stateManager[_chatViewModelId].ViewModel);
                IsChatViewOpen = false;
            }
        }

        public async Task TearDownProxyConnectionAsync(bool errorHappened = false)
        {
            // Stays empty when no state machine exists, so failures before connecting are tracked
            // with an empty end state.
            var sessionEndedState = string.Empty;

            // The audio manager is released first, so route changes during the rest of teardown
            // reach no handler.
            if (_voipAudioManager != null)
            {
                _voipAudioManager.VoipAudioRouteChanged -= VoipAudioManager_VoipAudioRouteChanged;
                _voipAudioManager.Dispose();
                _voipAudioManager = null;
            }

            // Closes the chat view before its message handlers are detached and the history is
            // cleared.
            CloseChatView();
            if (ChatMessageReceiver != null)
            {
                ChatMessageReceiver.OnMessageSent -= ChatMessageReceiver_MessageSent;
                ChatMessageReceiver.OnMessageReceived -= ChatMessageReceiver_MessageReceived;
            }

            if (_localNotification != null)
            {
                _localNotification.OnLiveAssistanceChatMessageLocalNotificationTapped -= _localNotification_OnLiveAssistanceChatMessageLocalNotificationTapped;
                // Stops the share-video reminder loop at its next check and removes any reminder
                // already shown.
                _cancelShareVideoNotifications = true;
                DismissShareVideoNotification();
            }

            if (_remoteFittingFlowStateMachine != null)
            {
                // BLE
                sessionEndedState = _remoteFittingFlowStateMachine.State.Name();
                // Ending during BLE sharing counts as an error even when the caller passed false;
                // for example, a session that ends while sharing moves to GeneralErrorViewModel
                // with the state name tracked.
                errorHappened |= _remoteFittingFlowStateMachine.State == RemoteFittingFlowStateMachine.RemoteFittingFlowState.SharingBle;
                _remoteFittingFlowStateMachine.DidChangeStateEvent -= RemoteFittingFlowStateMachine_HandleDidChangeStateEvent;
                _remoteFittingFlowStateMachine.WillChangeStateEvent -= RemoteFittingFlowStateMachine_HandleWillChangeStateEvent;
                _remoteFittingFlowStateMachine.SaveProgressChanged -= RemoteFittingFlowStateMachine_SaveProgressChanged;
                _remoteFittingFlowStateMachine.SaveCompleted -= RemoteFittingFlowStateMachine_SaveCompleted;
                _remoteFittingFlowStateMachine.ReadyToEndCall -= RemoteFittingFlowStateMachine_ReadyToEndCall;
            }

            // Detaching these stops further property changes from starting teardown again.
            _voipManager.PropertyChanged -= VoipCallManager_PropertyChanged;
            _voipManager.UserInitiatedEndCall -= VoipCallManager_UserInitiatedEndCall;

            _chatMessagesHistory?.Clear();
            // Any chat event arriving after this would find no history, which is why the chat
            // handlers are detached above.
            _chatMessagesHistory = null;

            _remoteFittingFlowStateMachine?.Dispose();
            _remoteFittingFlowStateMachine = null;

            // Video
            RemoveListeners();
            // The video handlers are removed before the session ends, so the end of the session
            // does not call OnSessionEnded and start teardown again.
            _videoCallManager.EndSession();

            // Clearing both streams raises property changes so the views stop rendering video.
            LocalCameraStream = null;
            RemoteCameraStream = null;
            CloseConfirmEndCallDialog();
            // Navigation is awaited before the app state handler is removed and the end is
            // tracked.
            await ShowEndViewAsync(errorHappened);
            _appStateManager.AppStateChanged -= AppStateManager_AppStateChanged;
            _tracker.GetEvent<ILiveAssistanceEvent>().SessionEnded(sessionEndedState, errorHappened);
        }

        void CloseConfirmEndCallDialog()
        {
            // Closes the shared dialog only while this view's confirmation is open.
            if (_closingDialogIsVisible)
            {
                DialogViewModel.Close();
            }
        }

        async Task ShowEndViewAsync(bool errorHappened)
        {
            // A later teardown call returns here, so only the first call navigates.
            if (closing)
            {
                return;
            }
            closing = true;
            await NavigateToEndViewAsync(errorHappened);
        }

        private async Task NavigateToEndViewAsync(bool errorHappened)
        {
            logger.Trace("NavigateToEndViewAsync");

            // Set when LiveSupportVMClose closes this view directly; then no end view is shown.
            if (_abortNavigateToEndViewAsync)
            {
                logger.Trace("Abort NavigateToEndViewAsync");
                return;
            }

            try
            {
                // The end view gets the id of a state entry holding this instance so it can reach
                // this view model.
                var taInitArguments = _stateManager.StartNew(Guid.NewGuid());
                taInitArguments.ViewModel = this;

                if (errorHappened)
                {
                    ShowViewModel<GeneralErrorViewModel>(new { id = taInitArguments.Id });
                }
                else
                {
                    ShowViewModel<SessionEndedViewModel>(new { id = taInitArguments.Id });
                }

                DidNavigateToEndView = true;
            }
            catch (Exception ex)
            {
                logger.Error(ex, "Exception caught in ShowEndViewAsync");
                if (CrossDeviceInfo.Current.Platform != Plugin.DeviceInfo.Abstractions.Platform.Android)
                {
                    throw ex;
                }
                // On Android a failed navigation waits for any app state change, such as returning
                // to the foreground, and then tries again; each retry can wait again.
                await WaitUntilAppStateChanges();

                await NavigateToEndViewAsync(errorHappened);
            }
        }

        private async Task WaitUntilAppStateChanges()
        {
            logger.Trace($"WaitUntilAppStateChanges: waiting");
            // Removing first keeps a single subscription if a wait is already pending.
            _appStateManager.AppStateChanged -= WaitUntilAppStateChanges_AppStateManager_AppStateChanged;
            _appStateManager.AppStateChanged += WaitUntilAppStateChanges_AppStateManager_AppStateChanged;
            // A fresh, unset event for each wait, so a signal from an earlier wait does not end
            // this one early.
            _appStateChangedSignal = new AutoResetEvent(false);
            // Blocks a thread-pool thread, not the caller, until the app state handler sets the
            // event.
            await Task.Run(() => _appStateChangedSignal.WaitOne());
            _appStateManager.AppStateChanged -= WaitUntilAppStateChanges_AppStateManager_AppStateChanged;
            logger.Trace($"WaitUntilAppStateChanges: done");
        }

        public void LiveSupportVMClose(bool invokeClose = false)
        {
            // Releases the voip manager binding, lets the view react through CallEndedInteraction
            // and restarts the startup manager.
            _voipManager.IsBound = false;
            _callEndedInteraction.Raise();
            Mvx.GetSingleton<IStartupManager>().Start();
            if (invokeClose)
            {
                // Stops any end-view navigation that has not happened yet before this view model
                // closes itself.
                _abortNavigateToEndViewAsync = true;
                this.Close(this);
            }
        }

        void SubscribeToListeners()
        {
            logger.Trace("SubscribeToListeners");
            // Must be balanced by RemoveListeners; GetConnectionResponse calls both in that order.
            _videoCallManager.OnSessionEnded += OnSessionEnded;
            _videoCallManager.OnLocaleStreamCreated += OnLocaleStreamCreated;
            _videoCallManager.OnRemoteStreamCreated += OnRemoteStreamCreated;
            _videoCallManager.OnConnectionErrorStatusChanged += OnConnectionErrorStatusChanged;
            _videoCallManager.OnVideoSubscriptionChanged += OnVideoSubscriptionChanged;
            _videoCallManager.OnSubscriberAudioStatusChanged += VideoCallManager_OnSubscriberAudioStatusChanged;
        }

        void RemoveListeners()
        {
            logger.Trace("RemoveListeners");
            // Removing handlers that are not attached does nothing, so this is safe to call from
            // teardown and from OnSessionEnded alike.
            _videoCallManager.OnSessionEnded -= OnSessionEnded;
            _videoCallManager.OnLocaleStreamCreated -= OnLocaleStreamCreated;
            _videoCallManager.OnRemoteStreamCreated -= OnRemoteStreamCreated;
            _videoCallManager.OnConnectionErrorStatusChanged -= OnConnectionErrorStatusChanged;
            _videoCallManager.OnVideoSubscriptionChanged -= OnVideoSubscriptionChanged;
            _videoCallManager.OnSubscriberAudioStatusChanged -= VideoCallManager_OnSubscriberAudioStatusChanged;
        }

        public void OnVideoSubscriptionChanged()
        {
            // Only re-raises the bound stream properties, so the views re-read them and the local
            // getter applies VideoDisabled again.
            logger.Trace("OnVideoSubscriptionChanged");
            RaisePropertyChanged(() => LocalCameraStream);
            RaisePropertyChanged(() => RemoteCameraStream);
        }

        private void OnSessionEnded()
        {
            // Handlers are removed first so the session's end is processed once before teardown.
            RemoveListeners();
            OnLiveFittingEnded();
        }

        private void OnPublishStarted(object obj)
        {
            logger.Trace("OnPublishStarted");
            OnHIUserStreamChanged(obj);
        }

        private void OnLocaleStreamCreated(object cameraStream)
        {
            // The stream object may be null; it is stored as the local stream as it is.
            logger.Trace($"OnLocaleStreamCreated, cameraStream == null = {cameraStream == null}");
            OnHIUserStreamChanged(cameraStream);
        }

        private void OnRemoteStreamCreated(object cameraStream)
        {
            logger.Trace($"OnRemoteStreamCreated, cameraStream == null = {cameraStream == null}");
            // update HCP status
            OnHCPStatusChanged(new HCPStatus(_videoCallManager.IsAudioSubscriptionEnabled, _videoCallManager.IsVideoSubscriptionEnabled, cameraStream));
            // On Android with an ASHA system each new remote stream sends audio to the speaker and
            // re-arms the one-time route back to HI in VoipAudioManager_VoipAudioRouteChanged.
            if (Xamarin.Essentials.DeviceInfo.Platform == DevicePlatform.Android && _isASHASystem)
            {
                _isASHAWorkAroundDone = false;
                RouteAudio(VoipAudioRoute.Speaker);
            }
        }

        private void OnConnectionErrorStatusChanged(int errorCode, string errorMessage)
        {
            // Only tracked and logged; an error status alone does not end the call.
            _tracker.GetEvent<ILiveAssistanceEvent>().SessionFailed(errorCode);
            logger.Trace("OnConnectionErrorStatusChanged, status =" + errorMessage);
        }

        private void OnLiveFittingEnded()
        {
            // Tracks the end cause, then tears down with errorHappened false.
            _tracker.GetEvent<ILiveAssistanceEvent>().SessionWillEnd("FittingEnded");
            TearDownProxyConnectionAsync();
        }

        //From hcp
        private void OnHCPStatusChanged(HCPStatus hcpStatus)
        {
            // The spinner runs while there is no remote stream and stops once one arrives.
            RemoteCameraStream = hcpStatus.CameraStream;
            if (RemoteCameraStream == null)
            {
                LiveAssistanceUI.SpinnerIsActive = true;
            }
            else
            {
                LiveAssistanceUI.SpinnerIsActive = false;
            }

            RaisePropertyChanged(() => LiveAssistanceUI);
        }

        //From User
        private void OnHIUserStreamChanged(object hiUserStream)
        {
            // The setter logs the stream and raises LocalCameraStream.
            LocalCameraStream = hiUserStream;
        }

        private void VideoCallManager_OnSubscriberAudioStatusChanged(AudioStatus audioStatus)
        {
            _hcpAudioStatus = audioStatus;

            // Acts only on a change to DefinitelyUnmuted since the last routing; for example
            // Unknown then DefinitelyUnmuted while sharing BLE routes to the speaker once, and a
            // repeated DefinitelyUnmuted is ignored because the snapshot already matches.
            if ((_remoteFittingFlowStateMachine != null) && (audioStatus == AudioStatus.DefinitelyUnmuted) && (_hcpAudioStatusWhenAudioWasRouted != AudioStatus.DefinitelyUnmuted))
            {
                _hcpAudioStatusWhenAudioWasRouted = _hcpAudioStatus;

                if (_remoteFittingFlowStateMachine.State == RemoteFittingFlowStateMachine.RemoteFittingFlowState.SharingBle)
                {
                    RouteAudio(VoipAudioRoute.Speaker);
                }
            }
        }

        private async Task ShowShareVideoNotificationsAsync()
        {
            // Waits 2 s, then shows up to 5 reminders of 5 s each, about 27 s in total; only the
            // first reminder plays a sound.
            var delayMilliseconds = 2000;
            await Task.Delay(delayMilliseconds);
            var numberOfNotifications = 5;
            for (var i = 0; i < numberOfNotifications; i++)
            {
                // Checked before each reminder, so cancelling stops the loop at the next round,
                // not during a delay.
                if (_cancelShareVideoNotifications)
                {
                    return;
                }
                PresentInfoNotification(i == 0);
                await Task.Delay(5000);
                DismissShareVideoNotification();

            }
        }

        private void PresentInfoNotification(bool playSound)
        {
            // Uses a fixed identifier so DismissShareVideoNotification can remove it.
            _localNotification.SendLocalNotification(Resources.Strings.AssistLiveCallNotificationTitle, null, 
                Resources.Strings.LiveAssistanceShareVideoNotification, LocalNotificationIdentifier.LiveAssistanceShareVideo, playSound);
        }

        private void DismissShareVideoNotification()
        {
            // Removes every shown notification with the share-video identifier.
            _localNotification.DismissNotifications(LocalNotificationIdentifier.LiveAssistanceShareVideo);
        }

        /// <summary>
        /// Set by teardown or when the app gains focus; nothing sets it back to false, so the
        /// reminders stop for good.
        /// </summary>
        bool _cancelShareVideoNotifications;
        private void AppStateManager_AppStateChanged(object sender, AppStateChangedEventArgs e)
        {
            // Only a change to focused acts: it cancels further reminders and removes the one on
            // screen.
            if (e.New.IsAppFocused)
            {
                _cancelShareVideoNotifications = e.New.IsAppFocused;
                DismissShareVideoNotification();
            }

        }

        /// <summary>
        /// Replaced with a new instance on each WaitUntilAppStateChanges call; this handler sets
        /// whichever instance is current.
        /// </summary>
        AutoResetEvent _appStateChangedSignal = new AutoResetEvent(false);
        private void WaitUntilAppStateChanges_AppStateManager_AppStateChanged(object sender, AppStateChangedEventArgs e)
        {
            _appStateChangedSignal.Set();
        }


        #endregion
    }

}
