/*
 * Hosts the live-assistance call screen: it shows the local and remote video streams, the mic,
 * camera, chat and end-call buttons, a fading info message, a pulsing ring for unread chat, and a
 * sliding progress panel for hearing-instrument installation. OnCreate finds the views, resolves
 * the VoIP, call and app-state managers, wires events and finally applies MvvmCross bindings. The
 * bindings push view-model values into this activity's properties, whose setters drive the
 * animations and the video containers. App focus changes are relayed to a foreground notification
 * service, and the call-ended interaction and OnDestroy tear the call and its event wiring down.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Support.Constraints;
using Android.Support.Transitions;
using Android.Views;
using Android.Views.Animations;
using Android.Widget;
using Gandalf.Droid.Cross.Bindings;
using Gandalf.Droid.Shared.ViewControls;
using Gandalf.Helpers;
using Gandalf.Managers.CallManager;
using Gandalf.Managers.VoipManager;
using Gandalf.ViewModels.OpenTok;
using Model.Managers;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Binding.Droid;
using MvvmCross.Binding.Droid.BindingContext;
using MvvmCross.Plugins.Color.Droid;
using MvvmCross.Plugins.Visibility;
using MvvmCross.Platform;
using System.Threading.Tasks;
using Java.Lang;
using Common.Logging;
using Xamarin.Essentials;
using System.Linq;
using MvvmCross.Core.ViewModels;
using Common;

namespace Gandalf.Droid
{
    /// <summary>
    /// SingleInstance means a relaunch of this screen does not create a second copy; the new intent
    /// arrives in OnNewIntent instead.
    /// </summary>
    [Activity(Label = "LiveSupportActivity", Theme = "@style/LightTheme.LiveSupport", LaunchMode = LaunchMode.SingleInstance, ScreenOrientation = ScreenOrientation.Portrait)]
    public class LiveSupportActivity : GNBaseActivity<LiveAssistanceViewModel>
    {
        private static readonly ILogger logger = LogProvider.LogManager.GetLogger<LiveSupportActivity>();
        /// <summary>
        /// Counts down the info dialog's visible time; its expiry fades the dialog out and clears
        /// the view-model flag.
        /// </summary>
        private Timer _dialogMessageViewTimer;
        private FrameLayout _localVideoContainer;
        private FrameLayout _remoteVideoContainer;
        private View _localCameraStream;
        private View _remoteCameraStream;
        private View _centerHcpImageandProgressBarView;
        private ImageButton _chatBtn;
        private ImageButton _micBtn;
        private ImageButton _cameraBtn;
        private ImageButton _callEndBtn;
        private ImageView _chatButtonPulseAnimationRing;
        /// <summary>
        /// Infinite pulse on the ring around the chat button, built once in SetAnimationProperties
        /// and only started while unread messages exist.
        /// </summary>
        private Android.Animation.ObjectAnimator _pulseAnimation;
        private ConstraintLayout _liveSupportActivityContainer;
        private ConstraintLayout _installingProgressBarContainer;
        private LabelControl _installingProgressStatusTextView;
        private ProgressBar _installingProgressBar;
        private LinearLayout _installingProgressBarResultContainer;
        private ImageControl _installingProgressBarResultImage;
        private LabelControl _installingProgressBarResultText;
        private ImageView _installingProgressBarLeftHearingInstrumentImage;
        private ImageView _installingProgressBarRightHearingInstrumentImage;
        private LabelControl _dialogInfoLabel;
        private LabelControl _centerStatusLabel;
        private LabelControl _errorMessageLabel;
        private ImageView _centerImageView;
        private ProgressBar _progressBar;
        /// <summary>
        /// Lets other code stop OnDestroy from asking the system to end a live VoIP call; it
        /// defaults to true, so destroying the screen ends the call.
        /// </summary>
        public bool CallEndCallOnDestroy { get; set; } = true;
        private IDisposable _callEndedSubscription;
        private ICallManager _callManager;
        private IVoipManager _voipCallManager;
        private IAppStateManager _appStateManager;
        /// <summary>
        /// Raises AppStateChangedAndConfirmed, which OnAppStateChangedAndConfirmed uses to start or
        /// stop the call notification service.
        /// </summary>
        private AppStateHelper _appStateHelper;
        /// <summary>
        /// Backing value for IsInstallInProgress, compared before each set so the slide transition
        /// runs only on a real change.
        /// </summary>
        private bool _isInstallInProgress;
        /// <summary>
        /// Last installation progress fraction set by binding; the bar itself receives this value
        /// scaled to an integer.
        /// </summary>
        private float _progressValue;
        public string CallID
        {
            get;
            private set;
        }
        protected override void OnCreate(Bundle bundle)
        {
            // The window flags are set before base.OnCreate so content is laid out full screen
            // behind the status bar from the first layout pass.
            Window.DecorView.SystemUiVisibility = (StatusBarVisibility)(SystemUiFlags.LayoutStable | SystemUiFlags.LayoutFullscreen);
            base.OnCreate(bundle);

            SetContentView(Resource.Layout.LiveSuppportActivity);
            _localVideoContainer = FindViewById<FrameLayout>(Resource.Id.localVideoContainer);
            _remoteVideoContainer = FindViewById<FrameLayout>(Resource.Id.remoteVideoContainer);
            _centerHcpImageandProgressBarView = FindViewById<RelativeLayout>(Resource.Id.centerView);
            _chatBtn = FindViewById<ImageButton>(Resource.Id.chatBtn);
            _micBtn = FindViewById<ImageButton>(Resource.Id.micBtn);
            _cameraBtn = FindViewById<ImageButton>(Resource.Id.cameraBtn);
            _callEndBtn = FindViewById<ImageButton>(Resource.Id.callEndBtn);
            _chatButtonPulseAnimationRing = FindViewById<ImageView>(Resource.Id.chatButtonPulseAnimationRing);
            _dialogInfoLabel = FindViewById<LabelControl>(Resource.Id.dialogInfoLabel);
            _centerStatusLabel = FindViewById<LabelControl>(Resource.Id.centerStatusLabel);
            _errorMessageLabel = FindViewById<LabelControl>(Resource.Id.errorMessageLabel);
            _centerImageView = FindViewById<ImageView>(Resource.Id.centerImageView);
            _progressBar = FindViewById<ProgressBar>(Resource.Id.indeterminateProgressBar);
            _liveSupportActivityContainer = FindViewById<ConstraintLayout>(Resource.Id.liveSupportActivityContainer);
            _installingProgressBarContainer = FindViewById<ConstraintLayout>(Resource.Id.hearingInstrumentInstallationProgressBarContainer);
            _installingProgressStatusTextView = FindViewById<LabelControl>(Resource.Id.hearingInstrumentInstallationProgressStatusTextView);
            _installingProgressBar = FindViewById<ProgressBar>(Resource.Id.hearingInstrumentInstallationProgressBar);
            _installingProgressBarResultContainer = FindViewById<LinearLayout>(Resource.Id.hearingInstrumentInstallationProgressBarResultContainer);
            _installingProgressBarResultImage = FindViewById<ImageControl>(Resource.Id.hearingInstrumentInstallationProgressBarResultImage);
            _installingProgressBarResultText = FindViewById<LabelControl>(Resource.Id.hearingInstrumentInstallationProgressBarResultText);
            _installingProgressBarLeftHearingInstrumentImage = FindViewById<ImageView>(Resource.Id.hearingInstrumentInstallationProgressBarLeftHearingInstrumentImage);
            _installingProgressBarRightHearingInstrumentImage = FindViewById<ImageView>(Resource.Id.hearingInstrumentInstallationProgressBarRightHearingInstrumentImage);
            // The managers are resolved before any handlers are attached, because the handlers and
            // OnDestroy dereference them.
            _voipCallManager = Mvx.Resolve<IVoipManager>();
            _callManager = Mvx.GetSingleton<ICallManager>();
            _appStateManager = Mvx.GetSingleton<IAppStateManager>();
            _appStateHelper = new AppStateHelper(
                                        _appStateManager,
                                        1000
                                        );
            _appStateHelper.AppStateChangedAndConfirmed += OnAppStateChangedAndConfirmed;
            _callManager.PropertyChanged += CallManager_PropertyChanged;

            // The view model raises this event when it wants the VoIP call ended; the handler
            // forwards it to the VoIP manager.
            ViewModel.EndVoipCall += EndVoipCall;

            _dialogMessageViewTimer = new Timer(TimeSpan.FromSeconds(3));
            _dialogMessageViewTimer.timerExpired += _dialogMessageViewTimer_TimerExpired;

            _callEndBtn.Click += _callEndBtn_OnClick;
            _cameraBtn.Click += _cameraBtn_Click;
            _micBtn.Click += _micBtn_Click;
            _chatBtn.Click += _chatBtn_Click;
            // Builds the animator before SetupBindings, because the first binding of
            // ControlMessageReadStatus may immediately start it.
            SetAnimationProperties();
            // These flags let the call screen light the display and show above the lock screen.
            Window.AddFlags(Android.Views.WindowManagerFlags.TurnScreenOn
                            | Android.Views.WindowManagerFlags.DismissKeyguard
                            | Android.Views.WindowManagerFlags.ShowWhenLocked);

            // Runs last because binding setters touch the views, the timer and the animator
            // assigned above.
            SetupBindings();
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
        {
            // Forwards results to Xamarin.Essentials first so its pending permission requests
            // complete, then lets the base activity handle them.
            Xamarin.Essentials.Platform.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }
        private void OnAppStateChangedAndConfirmed(object sender, AppStateChangedEventArgs appState)
        {
            // Only focus changes matter here; other confirmed state changes are ignored.
            if(!appState.IsAppFocusedChanged)
            {
                return;
            }
            Intent intent = new Intent(
                                        this,
                                        Java.Lang.Class.FromType(typeof(Platform.Notifications.VoipNotificationForegroundService))
                                    );
            // Regaining focus, or lacking a needed permission, sends the service a stop request;
            // losing focus while a VoIP call is active tells it a call continues in the
            // background. Losing focus with no call sends nothing.
            if (appState.New.IsAppFocused || Platform.Notifications.DroidVoipPermissionHelper.OneOrMorePermissionsAreMissing)
            {
                intent.SetAction(Platform.Notifications.VoipNotificationForegroundService.RequestServiceStop);
                Application.Context.StartService(intent);
            }
            else
            {
                if(_voipCallManager.IsInCall())
                {
                    intent.SetAction(Platform.Notifications.VoipNotificationForegroundService.OngoingCallInBackground);
                    Application.Context.StartService(intent);
                }
            }
        }
        public bool IsInstallInProgress
        {
            get
            {
                return _isInstallInProgress;
            }
            set
            {
                // Repeated bindings with the same value are ignored, so the panel does not re-run
                // its transition.
                if (_isInstallInProgress != value)
                {
                    _isInstallInProgress = value;
                    SetInstallInProgress(_isInstallInProgress);
                }
            }
        }
        /// <summary>
        /// async void because it is started from a property setter; the caller does not wait for
        /// the delay or the transition.
        /// </summary>
        private async void SetInstallInProgress(bool isInProgress)
        {
            if (!isInProgress)
            {
                // When installation ends, the panel stays on screen for two seconds so the result
                // icon and text, shown once InstallInProgress is false, can be read before it
                // slides away.
                await Task.Delay(2000);
            }
            using (ConstraintSet constraintSet = new ConstraintSet())
            {
                // Starts from the container's current constraints so only the panel's vertical
                // anchoring changes.
                constraintSet.Clone(_liveSupportActivityContainer);
                AutoTransition transition = new AutoTransition();
                transition.SetDuration(300);
                transition.SetInterpolator(new AccelerateDecelerateInterpolator());
                // Registers a 300 ms eased transition on the panel, so the constraint change
                // applied below is animated rather than instant.
                TransitionManager.BeginDelayedTransition(_installingProgressBarContainer, transition);
                if (isInProgress)
                {
                    // In progress: the top anchor is dropped and the bottom is pinned to the
                    // parent's bottom, which brings the panel up into view.
                    constraintSet.Clear(_installingProgressBarContainer.Id, ConstraintSet.Top);
                    constraintSet.Connect(_installingProgressBarContainer.Id, ConstraintSet.Bottom, ConstraintSet.ParentId, ConstraintSet.Bottom);
                }
                else
                {
                    // Finished: the top is pinned to the parent's bottom, which places the panel
                    // just below the visible area.
                    constraintSet.Clear(_installingProgressBarContainer.Id, ConstraintSet.Bottom);
                    constraintSet.Connect(_installingProgressBarContainer.Id, ConstraintSet.Top, ConstraintSet.ParentId, ConstraintSet.Bottom);
                }
                constraintSet.ApplyTo(_liveSupportActivityContainer);
            }
        }
        public float ProgressValue
        {
            get
            {
                return _progressValue;
            }
            set
            {
                _progressValue = value;
                // The fraction is multiplied by 100 and truncated; for example 0.375 gives 37 and
                // 0.999 gives 99.
                _installingProgressBar.Progress = (int)(_progressValue * 100);
            }
        }
        private void SetAnimationProperties()
        {
            // Each cycle grows the ring from its current size to 1.4 times while fading it to
            // fully transparent.
            var scaleXHolder = Android.Animation.PropertyValuesHolder.OfFloat("scaleX", 1.4f);
            var scaleYHolder = Android.Animation.PropertyValuesHolder.OfFloat("scaleY", 1.4f);
            var alphaHolder = Android.Animation.PropertyValuesHolder.OfFloat("alpha", 0f);
            _pulseAnimation = Android.Animation.ObjectAnimator.OfPropertyValuesHolder(_chatButtonPulseAnimationRing, scaleXHolder, scaleYHolder, alphaHolder);
            _pulseAnimation.SetDuration(1800);
            // A repeat count of -1 repeats indefinitely, and Restart jumps back to the starting
            // scale and alpha for each 1.8 s cycle.
            _pulseAnimation.RepeatCount = -1;
            _pulseAnimation.RepeatMode = Android.Animation.ValueAnimatorRepeatMode.Restart;
        }

        private void _chatBtn_Click(object sender, EventArgs e)
        {
            ViewModel.LoadChatCommand.Execute();
        }

        private void _micBtn_Click(object sender, EventArgs e)
        {
            ViewModel.MutedChangedCommand.Execute();

        }

        private void _cameraBtn_Click(object sender, EventArgs e)
        {
            ViewModel.VideoChangedCommand.Execute();
        }

        /// <summary>
        /// Ending the call is routed through the view model's confirmation dialog instead of ending
        /// the call directly.
        /// </summary>
        private void _callEndBtn_OnClick(object sender, EventArgs e)
        {
            ShowClosingDialog();
        }

        public override void OnBackPressed()
        {
            // Back does not finish the activity; it opens the same closing dialog as the end-call
            // button.
            ShowClosingDialog();
        }

        private void ShowClosingDialog()
        {
            ViewModel.ShowClosingDialogCommand.Execute();
        }

        protected override void OnDestroy()
        {
            logger.Trace("LiveSupportActivity ON_DESTROYED Called");
            // The system is asked to end a still-active VoIP call only when CallEndCallOnDestroy
            // allows it.
            if (_voipCallManager.IsInCall())
            {
                logger.Trace("LiveSupportActivity ON_DESTROYED Called, Ending LA Call forcefully.");
                if (CallEndCallOnDestroy == true)
                {
                    _voipCallManager.RequestSystemToEndCall();
                }
            }

            ActivityManager am = (ActivityManager)GetSystemService(Activity.ActivityService);
            if (am != null)
            {
                IList<ActivityManager.AppTask> appTasks = new List<ActivityManager.AppTask>(am.AppTasks);
                // When this activity is the root of its task, the first app task is hidden from
                // the recent-apps list.
                if (appTasks != null && appTasks.Count > 0 && IsTaskRoot)
                {
                    logger.Trace("LiveSupportActivity Exclude Live Support Activity from recents.");
                    appTasks[0].SetExcludeFromRecents(true);
                }
            }
            // The animator repeats forever, so it is cancelled here to stop it once the screen is
            // gone.
            _pulseAnimation?.Cancel();
            base.OnDestroy();
        }

        protected override void OnNewIntent(Intent intent)
        {
            base.OnNewIntent(intent);
            if (intent != null)
            {
                // A chat notification tap, or a tap on the service notification while chat is
                // open, closes and reopens chat so it loads again. Any other intent closes an open
                // chat and shows the call screen.
                if (LAChatNotificationClicked(intent) || ForegroundServivceClickedInChatView(intent))
                {
                    ViewModel.CloseChatView();
                    ViewModel.LoadChatCommand.Execute();
                }
                else if (ViewModel.IsChatViewOpen)
                {
                    ViewModel.CloseChatView();
                }
            }
        }

        bool LAChatNotificationClicked(Intent intent)
        {
            // True only when the extra is present and its value equals the same text as its key.
            return intent.HasExtra("LiveAssistanceChatlNotificationIntentExtra")
                        && intent.GetStringExtra("LiveAssistanceChatlNotificationIntentExtra") == "LiveAssistanceChatlNotificationIntentExtra"
                        ? true
                        : false;
        }
        bool ForegroundServivceClickedInChatView(Intent intent)
        {
            // Requires an open chat view and the presence of the package-name-prefixed extra; the
            // extra's value is not checked.
            return ViewModel.IsChatViewOpen && intent.HasExtra(Application.Context.PackageName + ".active_la_call");
        }

        private void _dialogMessageViewTimer_TimerExpired(object sender, EventArgs e)
        {
            AnimateDialogView(false);
            // Clearing the view-model flag keeps its state in line with the now-hidden dialog.
            ViewModel.LiveAssistanceUI.IsShowInfoDialog = false;
        }

        private void AnimateDialogView(bool show)
        {
            float toValue = show ? 1f : 0f;
            // Only alpha changes, so the label keeps its place in the layout while hidden.
            _dialogInfoLabel.Animate().Alpha(toValue).SetInterpolator(new AccelerateDecelerateInterpolator()).SetDuration(200).Start();
        }

        private bool controlMessageReadStatus;
        public bool ControlMessageReadStatus
        {
            set
            {
                // True means all messages are read, which stops the pulse; false starts it. The
                // flag is stored after the animation change.
                if (value)
                {
                    StopChatButtonAnimations();
                }
                else
                {
                    StartChatButtonAnimation();
                }
                controlMessageReadStatus = value;
            }
            get
            {
                return controlMessageReadStatus;
            }
        }

        private IMvxInteraction _callEndedInteraction;
        public IMvxInteraction CallEndedInteraction
        {
            set
            {
                // Any earlier subscription is disposed before the new interaction is subscribed,
                // so at most one subscription exists; a null value leaves none.
                _callEndedSubscription?.Dispose();
                _callEndedSubscription = null;
                _callEndedInteraction = value;
                // When the view model raises call ended, this activity detaches its manager,
                // timer, view-model and app-state handlers.
                _callEndedSubscription = _callEndedInteraction?.WeakSubscribe((sender, e) => Unsubscribe());
            }
            get
            {
                return _callEndedInteraction;
            }
        }

        private void Unsubscribe()
        {
            UnsubscribeObservers();
            UnsubscribeEvents();
        }

        private void UnsubscribeObservers()
        {
        }

        private void UnsubscribeEvents()
        {
            // Each source is null-checked, so this is safe to run even if OnCreate did not assign
            // every field.
            if (_callManager != null)
            {
                _callManager.PropertyChanged -= CallManager_PropertyChanged;
            }
            if (_dialogMessageViewTimer != null)
            {
                _dialogMessageViewTimer.timerExpired -= _dialogMessageViewTimer_TimerExpired;
            }
            if (ViewModel != null)
            {
                ViewModel.EndVoipCall -= EndVoipCall;
            }
            if(_appStateHelper != null)
            {
                _appStateHelper.AppStateChangedAndConfirmed -= OnAppStateChangedAndConfirmed;
            }
        }
        private void CallManager_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var callManager = sender as ICallManager;
            // Only the transition of IsInCall to false is logged; other property changes pass
            // through without action.
            if(e.PropertyName == PropertyUtility.GetPropertyName(() => callManager.IsInCall) && !callManager.IsInCall)
            {
                logger.Trace("Call is not active");
                return;
            }
        }
        private void EndVoipCall(object sender, EventArgs e)
        {
            logger.Trace("Start of EndVoipCall");
            // The end request goes through the system's call handling instead of tearing the
            // session down here.
            _voipCallManager.RequestSystemToEndCall();
        }
        private void StopChatButtonAnimations()
        {
            _chatButtonPulseAnimationRing.Visibility = ViewStates.Gone;
            // Visibility is set to Gone so the ring disappears, and the animator is cancelled so
            // it stops repeating.
            _pulseAnimation?.Cancel();
            // Also clears any view animation attached to the ring, which is separate from the
            // property animator.
            _chatButtonPulseAnimationRing.ClearAnimation();
        }

        private void StartChatButtonAnimation()
        {
            _chatButtonPulseAnimationRing.Visibility = ViewStates.Visible;
            // The ring is made visible before starting, because StopChatButtonAnimations leaves it
            // Gone.
            _pulseAnimation.Start();
        }

        private void SetupBindings()
        {
            var set = this.CreateBindingSet<LiveSupportActivity, LiveAssistanceViewModel>();
            set.Bind().For(t => t.LocalCameraStream).To(vm => vm.LocalCameraStream);
            set.Bind().For(t => t.RemoteCameraStream).To(vm => vm.RemoteCameraStream);

            // The centre image and spinner are visible only while the view model reports the
            // spinner as active.
            set.Bind(_centerHcpImageandProgressBarView).For(v => v.Visibility).To(vm => vm.LiveAssistanceUI.SpinnerIsActive).WithConversion<MvxVisibilityValueConverter>();


            // TwoWay keeps the mic button's selected state and AudioDisabled in step in both
            // directions; the camera button below works the same way with VideoDisabled.
            set.Bind(_micBtn).For(s => s.Selected).To(vm => vm.AudioDisabled).TwoWay();
            set.Bind(_micBtn).For(v => v.BindTestIdentifier()).To(vm => vm.LiveAssistanceUI.AudioButton.UITestID);

            set.Bind(this).For(v => v.ControlDialogMessageView).To(vm => vm.LiveAssistanceUI.IsShowInfoDialog);
            set.Bind(_dialogInfoLabel).For(v => v.Text).To(vm => vm.LiveAssistanceUI.InfoDialogLabel);
            set.Bind(_dialogInfoLabel).For(v => v.BindTestIdentifier()).To(vm => vm.LiveAssistanceUI.InfoDialogLabel.UITestID);

            set.Bind(_cameraBtn).For(s => s.Selected).To(vm => vm.VideoDisabled).TwoWay();
            set.Bind(_cameraBtn).For(v => v.BindTestIdentifier()).To(vm => vm.LiveAssistanceUI.VideoButton.UITestID);

            // Inverted, so the chat button is selected while unread messages exist; the same flag
            // also drives the pulse through ControlMessageReadStatus.
            set.Bind(_chatBtn).For(s => s.Selected).To(vm => vm.IsAllMessagesRead).WithConversion(Gandalf.Droid.Cross.Converters.BoolInversionConverter.Converter);
            set.Bind(_chatBtn).For(v => v.BindTestIdentifier()).To(vm => vm.LiveAssistanceUI.ChatButton.UITestID);

            set.Bind(this).For(view => view.ControlMessageReadStatus).To(vm => vm.IsAllMessagesRead);

            // IsInstallInProgress and ProgressValue are this activity's own properties, so their
            // setters run the slide transition and scale the bar.
            set.Bind().For(v => v.IsInstallInProgress).To(vm => vm.LiveAssistanceUI.InstallInProgress);
            set.Bind().For(v => v.ProgressValue).To(vm => vm.LiveAssistanceUI.InstallProgressSliderValue);
            set.Bind(_installingProgressStatusTextView).For(v => v.Text).To(vm => vm.LiveAssistanceUI.ProgressLabel);
            set.Bind(_installingProgressStatusTextView).For(v => v.BindVisible()).To(vm => vm.LiveAssistanceUI.InstallInProgress);
            set.Bind(_installingProgressBar).For(v => v.BindVisible()).To(vm => vm.LiveAssistanceUI.InstallInProgress);
            // The result container is hidden while installing and shown afterwards, during the
            // two-second pause before the panel slides out.
            set.Bind(_installingProgressBarResultContainer).For(v => v.BindHidden()).To(vm => vm.LiveAssistanceUI.InstallInProgress);
            set.Bind(_installingProgressBarResultImage).To(vm => vm.LiveAssistanceUI.InstallResultIcon);
            set.Bind(_installingProgressBarResultText).To(vm => vm.LiveAssistanceUI.InstallResultLabel);
            set.Bind(_installingProgressBarLeftHearingInstrumentImage).For(v => v.BindVisible()).To(vm => vm.LiveAssistanceUI.LeftHiEnabled);
            set.Bind(_installingProgressBarRightHearingInstrumentImage).For(v => v.BindVisible()).To(vm => vm.LiveAssistanceUI.RightHiEnabled);

            set.Bind(CallID).To(vm => vm.CallID);
            set.Bind(_centerStatusLabel).For(v => v.Text).To(vm => vm.LiveAssistanceUI.InfoTextLabel);
            set.Bind(_centerStatusLabel).For(v => v.BindTestIdentifier()).To(vm => vm.LiveAssistanceUI.InfoTextLabel.UITestID);
            set.Bind(_callEndBtn).For(v => v.BindTestIdentifier()).To(vm => vm.LiveAssistanceUI.EndCallButton.UITestID);
            set.Bind(_centerImageView).For(v => v.BindTestIdentifier()).To(vm => vm.LiveAssistanceUI.HCPIcon.UITestID);
            set.Bind(_progressBar).For(v => v.BindTestIdentifier()).To(vm => vm.LiveAssistanceUI.SpinnerIcon.UITestID);
            set.Bind(_errorMessageLabel).For(v => v.Text).To(vm => vm.LiveAssistanceUI.ErrorMessageLabel);
            set.Bind(_errorMessageLabel).For(v => v.BindTestIdentifier()).To(vm => vm.LiveAssistanceUI.ErrorMessageLabel.UITestID);

            // Bound by name and OneWay; the view model's interaction reaches the
            // CallEndedInteraction setter, which subscribes to it.
            set.Bind(this).For("CallEndedInteraction").To(ViewModel => ViewModel.CallEndedInteraction).OneWay();

            set.Apply();
        }

        private void UpdateStreamerContainer(ViewGroup streamContainer, View streamView)
        {
            // A null stream clears the container; otherwise the container is emptied and refilled
            // with the given view.
            if (streamView != null)
            {
                ActivateStreamContainer(streamContainer, streamView);
            }
            else
            {
                DeactivateStreamContainer(streamContainer);
            }
        }

        private void ActivateStreamContainer(ViewGroup streamContainer, View streamView)
        {
            // Clears the container first so it never holds an old stream alongside the new one.
            DeactivateStreamContainer(streamContainer);
            if (streamContainer == null || streamView == null)
            {
                return;
            }
            // Android does not allow a view that already has a parent to be added elsewhere, so
            // the stream view is detached from its current container first.
            if (streamView.Parent != null)
            {
                ((ViewGroup)streamView.Parent).RemoveView(streamView);
            }
            // The stream fills the container in both directions.
            var layoutParams = new FrameLayout.LayoutParams(
                ViewGroup.LayoutParams.MatchParent,
                ViewGroup.LayoutParams.MatchParent
                );
            streamContainer.AddView(streamView, layoutParams);
        }

        private void DeactivateStreamContainer(ViewGroup streamContainer)
        {
            if (streamContainer == null)
            {
                return;
            }
            streamContainer.RemoveAllViews();
            // Resets the background after removing the stream views.
            streamContainer.SetBackgroundColor(Color.Transparent);
        }

        public View LocalCameraStream
        {
            set
            {
                _localCameraStream = value;
                // A null value empties the local container; a view replaces whatever it held.
                UpdateStreamerContainer(_localVideoContainer, _localCameraStream);
            }
            get
            {
                return _localCameraStream;
            }
        }

        public View RemoteCameraStream
        {
            set
            {
                _remoteCameraStream = value;
                // After the remote stream is placed, the local stream is removed and added back to
                // its container, so every remote update also re-attaches the local view.
                UpdateStreamerContainer(_remoteVideoContainer, _remoteCameraStream);
                UpdateStreamerContainer(_localVideoContainer, _localCameraStream);
            }
            get
            {
                return _remoteCameraStream;
            }
        }

        private bool controlDialogMessageView;
        public bool ControlDialogMessageView
        {
            set
            {
                // Showing stops and restarts the three-second timer, so a repeated show begins a
                // new countdown; hiding stops the timer so a pending expiry cannot fire.
                if (value)
                {
                    _dialogMessageViewTimer?.StopTimer();
                    _dialogMessageViewTimer?.StartTimer();
                    AnimateDialogView(value);
                }
                else
                {
                    _dialogMessageViewTimer?.StopTimer();
                    AnimateDialogView(value);
                }
                controlDialogMessageView = value;
            }
            get
            {
                return controlDialogMessageView;
            }
        }
    }
}
