/*
 * Provides view models for a five-dot charging indicator, factories that build headers, footers,
 * buttons and wizard status models from theme styles, a reconnect pop-up that shows per-side
 * connection progress, and a styled message page element. The reconnect pop-up,
 * ConnectionStatusViewModel, owns one ProgressViewModel for each side. Each side model subscribes
 * to the connection manager and the hearing model singletons and recolours itself as instrument
 * state and progress change. The owner runs a restartable watchdog timer that surfaces expiry as
 * its own event. Disposing the owner releases both side models' subscriptions.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;
using Common;
using Gandalf.Classes;
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform;

namespace Gandalf.ViewModels.Common
{
    /// <summary>
    /// Holds a fixed row of dot view models and a ShouldAnimate flag. The flag is recalculated
    /// whenever the charging state or the battery level is assigned.
    /// </summary>
    public class AnimatedChargingViewModel : MvxViewModel
    {
        /// <summary>
        /// NoDots plus one value for each of the five dots that NumberofChargingDots creates.
        /// </summary>
        public enum ChargingDots
        {
            NoDots,
            Dot1,
            Dot2,
            Dot3,
            Dot4,
            Dot5
        }

        private const float DefaultRadius = 3.5f;
        /// <summary>
        /// Sets how many dot view models the constructor adds; the collection is not resized
        /// afterwards.
        /// </summary>
        private static readonly int NumberofChargingDots = 5;
        /// <summary>
        /// These three colours are read from the dark theme once per instance and copied into every
        /// dot, so later theme changes do not reach existing dots.
        /// </summary>
        public readonly GNColor DefaultColor = SharedThemeManager.DarkTheme.Background3;
        public readonly GNColor ChargingColor = SharedThemeManager.DarkTheme.Success;
        public readonly GNColor LowbatteryColor = SharedThemeManager.DarkTheme.Alert;
        private float animationDuration;
        private bool isCharging;
        private bool isConnected;
        private BatteryLevel batteryLevel;

        /// <summary>
        /// Relies on the declaration order of BatteryLevel, where anything below Full counts as not
        /// full. Charging at a level below Full gives true. Charging at Full, or not charging,
        /// gives false.
        /// </summary>
        public bool Animate
        {
            get { return IsCharging && BatteryLevel < BatteryLevel.Full; }
        }

        public ObservableCollection<AnimatedChargingDotViewModel> Dots { get; private set; } = new ObservableCollection<AnimatedChargingDotViewModel>();

        /// <summary>
        /// Every dot gets the same stroke 1.5, radius 3.5, max scale 2.0 and the same three
        /// colours. Only then is the initial state applied, so the dots exist before any property
        /// notification fires.
        /// </summary>
        public AnimatedChargingViewModel(BatteryLevel batteryLevel)
        {
            for (int i = 0; i < NumberofChargingDots; i++)
            {
                Dots.Add(new AnimatedChargingDotViewModel()
                {
                    StrokeColor = DefaultColor,
                    ChargingColor = ChargingColor,
                    BatteryLowColor = LowbatteryColor,
                    StrokeWidth = 1.5f,
                    Radius = DefaultRadius,
                    MaxScale = 2.0f
                });
            }

            // The field is set directly so that no IsCharging notification fires during
            // construction. The BatteryLevel setter below then computes ShouldAnimate from it,
            // which always yields false here because charging is false.
            isCharging = false;
            // AnimationDuration raises no change notification, so bindings only see the value that
            // is present when they first read it.
            AnimationDuration = 3.0f;
            BatteryLevel = batteryLevel;
        }

        /// <summary>
        /// Assigning this recomputes ShouldAnimate before notifying. It also raises BatteryLevel,
        /// so bindings keyed on the level re-read it after a charging change.
        /// </summary>
        public bool IsCharging
        {
            get { return isCharging; }
            set
            {
                isCharging = value;
                ShouldAnimate = Animate;

                RaisePropertyChanged(() => IsCharging);
                RaisePropertyChanged(() => BatteryLevel);
            }
        }

        /// <summary>
        /// Stored and notified independently; it does not feed into Animate or ShouldAnimate.
        /// </summary>
        public bool IsConnected
        {
            get { return isConnected; }
            set
            {
                isConnected = value;
                RaisePropertyChanged(() => IsConnected);
            }
        }

        public float AnimationDuration
        {
            get { return animationDuration; }
            set { animationDuration = value; }
        }

        /// <summary>
        /// Assigning the level recomputes ShouldAnimate before notifying. For example, with
        /// IsCharging true, moving from a lower level to Full flips ShouldAnimate from true to
        /// false.
        /// </summary>
        public BatteryLevel BatteryLevel
        {
            get
            {
                return batteryLevel;
            }
            set
            {
                batteryLevel = value;
                ShouldAnimate = Animate;
                RaisePropertyChanged(() => BatteryLevel);
            }
        }

        private bool isAnimating;

		/// <summary>
		/// Stores a value instead of evaluating Animate on read. A value assigned from outside
		/// stays only until the next IsCharging or BatteryLevel assignment overwrites it.
		/// </summary>
		public bool ShouldAnimate
		{
			get
			{
				return this.isAnimating;
			}
			set
			{
				this.isAnimating = value;
                RaisePropertyChanged(() => ShouldAnimate);
            }
		}
    }
}

namespace Gandalf.ViewModels.Common
{
	using Gandalf.Consent;

	/// <summary>
	/// Plain INotifyPropertyChanged model for one indicator dot. It stores the stroke, charging and
	/// low-battery colours and the geometry the charging view model passes in.
	/// </summary>
	public class AnimatedChargingDotViewModel : System.ComponentModel.INotifyPropertyChanged
    {
		private GNColor strokeColor;
        private GNColor chargingColor;
        private GNColor batteryLowColor;
		private float strokeWidth;
		private float radius;
		private float maxScale;

		public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// The setters pass nameof explicitly, so the raised name does not depend on the caller
		/// attribute. The Raise extension on the event handles the case where no one is subscribed.
		/// </summary>
		private void OnPropertyChanged([CallerMemberName]string name = null)
		{
			PropertyChanged.Raise(this, name);
		}

        public GNColor StrokeColor
        {
            get
            {
                return this.strokeColor;
            }
            set
            {
                this.strokeColor = value;
                this.OnPropertyChanged(nameof(StrokeColor));
            }
        }

        public GNColor BatteryLowColor
        {
            get
            {
                return this.batteryLowColor;
            }
            set
            {
                this.batteryLowColor = value;
                this.OnPropertyChanged(nameof(BatteryLowColor));
            }
        }

        public GNColor ChargingColor
        {
            get
            {
                return this.chargingColor;
            }
            set
            {
                this.chargingColor = value;
                this.OnPropertyChanged(nameof(ChargingColor));
            }
        }

        public float StrokeWidth
        {
            get
            {
                return this.strokeWidth;
            }
            set {
                this.strokeWidth = value;
                this.OnPropertyChanged(nameof(StrokeWidth));
            }
        }

        public float Radius {
            get {
                return this.radius;
            }
            set {
                this.radius = value;
            }
        }

		public float MaxScale {
            get {
                return this.maxScale;
            }
			set {
                this.maxScale = value;
                this.OnPropertyChanged(nameof(MaxScale));
			}
		}
    }
}

namespace Gandalf.ViewModels.Common.Factories
{
    using Gandalf.Consent;

    /// <summary>
    /// The constructor is private, so the class is used only through its static methods.
    /// </summary>
    public class HeaderViewModelFactory : BaseBarViewModelFactory
    {
        private HeaderViewModelFactory() {}

        /// <summary>
        /// Builds a plain header and then chains two buttons onto it: Cancel aligned left with
        /// cancelCommand, and Save aligned right with saveCommand.
        /// </summary>
        public static HeaderViewModel CreateSaveHeader(StringsIds title, ColorStyles headerColorStyle, IMvxCommand saveCommand, IMvxCommand cancelCommand)
        {
            return CreateHeader(title, headerColorStyle)
                .AddButton(new StringsIds("SystemSaveHeaderLabelCancel"), cancelCommand, Alignment.Left)
                .AddButton(new StringsIds("SystemSaveHeaderLabelSave"), saveCommand, Alignment.Right);
        }

        /// <summary>
        /// Title = { Text = title } is a nested initializer. It sets Text on the Title object that
        /// HeaderViewModel already created, so Title must be non-null after construction.
        /// </summary>
        public static HeaderViewModel CreateHeader(StringsIds title, ColorStyles headerColorStyle)
        {
            var headerViewModel = new HeaderViewModel()
            {
                Title = { Text = title },
                ColorStyle = headerColorStyle,
            };
            return headerViewModel;
        }

        private static FontStyle GetFontStyle(ColorStyles headerColorStyle)
        {
            return SharedThemeManager.GetTheme(headerColorStyle).FontStyles.Title;
        }
    }
    public static class ButtonViewModelFactory
    {
        /// <summary>
        /// Builds a standard button of the toolbar subtype and then applies one alignment to both
        /// the button and its icon. Alignment.Default is used when none is given.
        /// </summary>
        public static ToolbarButtonViewModel CreateToolbarButton(string iconName, StringsIds title, IMvxCommand clickCommand, ColorStyles buttonColorStyle, Alignment alignment = Alignment.Default) {
            var button = CreateButton<ToolbarButtonViewModel>(iconName, title, clickCommand, buttonColorStyle);
            button.HorizontalAlignment = alignment;
            button.IconHorizontalAlignment = alignment;
			return button;
		}

		/// <summary>
		/// Thin wrapper that fixes the generic builder to the plain ButtonViewModel type.
		/// </summary>
		public static ButtonViewModel CreateButton(string iconName, StringsIds title, IMvxCommand clickCommand, ColorStyles buttonColorStyle)
        {
            return CreateButton<ButtonViewModel>(iconName, title, clickCommand, buttonColorStyle);
        }

        /// <summary>
        /// Starts from a standard button, then adds a 1-unit border with corner radius 4 in the
        /// style's Brand colour. It also replaces the label font with a bold, normal-cased variant
        /// coloured with that same Brand colour.
        /// </summary>
        public static ButtonViewModel CreateBorderedButton(string iconName, StringsIds title, IMvxCommand clickCommand, ColorStyles buttonColorStyle) 
        {
            var button = CreateButton<ButtonViewModel>(iconName, title, clickCommand, buttonColorStyle);
            button.BorderColor = SharedThemeManager.GetTheme(buttonColorStyle).Brand;
            button.BorderWidth = 1;
            button.BorderCornerRadius = 4;
            button.ShowBorder = true;
            button.Label.FontStyle = SharedThemeManager.LightTheme.FontStyles.SmartButtonActiveCenter.Bolded()
                .Colored(SharedThemeManager.GetTheme(buttonColorStyle).Brand).NormalCased();

            return button;
        }

        /// <summary>
        /// Shared builder behind every public button method; new() lets it create any
        /// ButtonViewModel subtype. Each button starts enabled with the Button1 font from the light
        /// theme, whatever colour style is passed.
        /// </summary>
        private static T CreateButton<T>(string iconName, StringsIds title, IMvxCommand clickCommand, ColorStyles buttonColorStyle)
            where T : ButtonViewModel, new()
        {
            // UITestID is built from which parts are present. An icon and title text give
            // "ImageLabelButton", a title alone gives "LabelButton", an icon alone gives
            // "ImageButton", and neither gives "Button".
            var result = new T() {
                Icon = new IconViewModel() { IconName = iconName },
                Label = new LabelViewModel() { Text = title, FontStyle = SharedThemeManager.LightTheme.FontStyles.Button1 },
                Enabled = true,
                Click = clickCommand,
                ColorStyle = buttonColorStyle,
                UITestID = (string.IsNullOrEmpty(iconName)?"":"Image") + (string.IsNullOrEmpty(title.Text)?"":"Label") + "Button"
            };
            return result;
        }

    }

    /// <summary>
    /// The constructor is private, so the class is used only through CreateFooter. Every footer it
    /// builds carries the shared Footer test id.
    /// </summary>
    public class FooterViewModelFactory : BaseBarViewModelFactory
    {
        private FooterViewModelFactory() {}

        public static FooterViewModel CreateFooter(ColorStyles footerColorStyle)
        {
            var footerViewModel = new FooterViewModel()
            {
                ColorStyle = footerColorStyle,
                UITestID = UITestIDs.Footer
            };

            return footerViewModel;
        }
    }

    public class BaseBarViewModelFactory
    {
        protected BaseBarViewModelFactory() {}

        /// <summary>
        /// Copies the fill and border colours from the page style of the theme selected by
        /// headerColorStyle onto the bar.
        /// </summary>
        protected virtual void SetupColors(BaseBarViewModel header, ColorStyles headerColorStyle)
        {
            var tempTheme = SharedThemeManager.GetTheme(headerColorStyle).PageStyle;
            header.FillColor = tempTheme.FillColor;
            header.BorderColor = tempTheme.BorderColor;
        }
    }

    public static class WizardStatusViewModelFactory
    {
        /// <summary>
        /// Standard wizard with the default "progress_1" step icon; it delegates to the generic
        /// builder with the base step type.
        /// </summary>
        public static WizardStatusViewModel Create(int numberOfSteps, string iconName = "progress_1" , bool showProgressBar = true)
        {
            return Create<WizardStatusViewModel, WizardStepViewModel>(numberOfSteps, iconName, showProgressBar);
        }

        /// <summary>
        /// Same as Create but builds the consent wizard and consent step types, with an
        /// outlined-dot default icon.
        /// </summary>
        public static ConsentHeaderWizardViewModel CreateConsent(int numberOfSteps, string iconName = "icon_dot_outlined_box_xs", bool showProgressBar = true)
        {
            return Create<ConsentHeaderWizardViewModel, ConsentWizardStepViewModel>(numberOfSteps, iconName, showProgressBar);
        }

         /// <summary>
        /// Creates a generic WizardStatusViewModel
        /// </summary>
        /// <typeparam name="TWizardType">The type of WizardStatusViewModel inheriting from it</typeparam>
        /// <typeparam name="TStepDefinition">The type of WizardStepViewModel base class</typeparam>
        /// <param name="numberOfSteps">Number of wizards steps in the wizard.</param>
        /// <param name="iconName">Name of the icon for the wizard steps, if empty it uses a default</param>
        /// <param name="showProgressBar">If setted to true a progress bAr will be present to show the progress.</param>
        public static TWizardType Create<TWizardType, TStepDefinition>(int numberOfSteps, string iconName, bool showProgressBar = true)
            where TWizardType : WizardStatusViewModel
            where TStepDefinition: WizardStepViewModel
        {
            // One step is created per requested step, so a count of 3 gives three steps. A count
            // of zero or less leaves the list empty.
            var steps = new List<WizardStepViewModel> ();
			for (int i = 0; i < numberOfSteps; i++) 
			{
				// Activator needs a public constructor on TStepDefinition that accepts the icon
				// name. Without one, CreateInstance throws MissingMethodException at runtime, not
				// at compile time.
				steps.Add((TStepDefinition)Activator.CreateInstance(typeof(TStepDefinition), new object[] { iconName }));
			}
            // The wizard type likewise needs a constructor that accepts the step list followed by
            // the progress-bar flag, in that order.
            return (TWizardType)Activator.CreateInstance(typeof(TWizardType), new object[] { steps, showProgressBar });
		}
    }
}

namespace Gandalf.ViewModels.Common.Reconnect
{
	using Model;
    using Managers.VoipManager;

    /// <summary>
    /// Empty MvxViewModel base shared by the pop-up view models.
    /// </summary>
    public class PopUpViewModel : MvxViewModel
    {
        public PopUpViewModel() { }
    }

    /// <summary>
    /// Owns the left and right progress models and a watchdog timer. The timer's expiry is
    /// re-raised as WatchDogTimerTimedOut so the view can react when reconnection takes too long.
    /// </summary>
    public class ConnectionStatusViewModel : PopUpViewModel, IDisposable
    {
        private bool isDisposed;
        /// <summary>
        /// Watchdog timeout in seconds; the timer is built with timeout × 1000 milliseconds.
        /// </summary>
        public const float WatchDogTimeOutDefault = 30f;
        public const float ConnectionStatusInitValue = 0.01f;
        public event EventHandler WatchDogTimerTimedOut;
        public const float DismissDelayIntervalDefaultValue = 1.2f;
        private global::Common.Timer _WatchDogTimer;
        private float _ConnectionWatchDogTimeOut;
        private IHearingModel hearingModel;
        private ProgressViewModel _LeftModel;
        private ProgressViewModel _RightModel;
        /// <summary>
        /// These are evaluated on every read through the hearing model's current system, so they
        /// follow changes of the hearing system without any notification.
        /// </summary>
        public bool ShowLeft => this.hearingModel.CurrentHearingSystem.HILeft.IsInUse;
        public bool ShowRight => this.hearingModel.CurrentHearingSystem.HIRight.IsInUse;

        /// <summary>
        /// Changing the timeout only affects a running timer. In that case Reset drops the old
        /// timer, and Start builds a new one with the new value. If the timer is stopped, the value
        /// is used the next time Start creates a timer.
        /// </summary>
        public float ConnectionWatchDogTimeOut
        {
            get { return _ConnectionWatchDogTimeOut; }
            set
            {
                _ConnectionWatchDogTimeOut = value;
                if (_WatchDogTimer != null && _WatchDogTimer.TimerRunning)
                {
                    ConnectionWatchDogReset();
                }
            }
        }

        public ProgressViewModel LeftModel
        {
            get
            {
                return _LeftModel;
            }
            private set
            {
                // Skips the notification when the same instance is assigned again.
                if (value != _LeftModel)
                {
                    _LeftModel = value;
                    RaisePropertyChanged(() => LeftModel);
                }
            }
        }

        public ProgressViewModel RightModel
        {
            get
            {
                return _RightModel;
            }
            private set
            {
                if (value != _RightModel)
                {
                    _RightModel = value;
                    RaisePropertyChanged(() => RightModel);
                }
            }
        }

        /// <summary>
        /// The timeout is assigned before the timer exists, so the setter's reset branch is
        /// skipped. The timer is then built with 30 × 1000 = 30000 ms but not started;
        /// ConnectionWatchDogStart must be called.
        /// </summary>
        public ConnectionStatusViewModel(IHearingModel hearingModel)
        {
            this.hearingModel = hearingModel;
            ConnectionWatchDogTimeOut = WatchDogTimeOutDefault;
            _WatchDogTimer = new global::Common.Timer(TimeSpan.FromMilliseconds(_ConnectionWatchDogTimeOut * 1000));
            _WatchDogTimer.timerExpired += ConnectionStatusTimedOut;

            // Each side model resolves singletons in its constructor. Any exception is swallowed
            // here, which can leave LeftModel or RightModel null, so later access uses
            // null-conditional calls.
            try
            {
                LeftModel = new ProgressViewModel(this);
                LeftModel.ProgressSide = HearingInstrumentSide.Left;

                RightModel = new ProgressViewModel(this);
                RightModel.ProgressSide = HearingInstrumentSide.Right;
            }
            catch (Exception)
            {
                // By catching exceptions here, we wont propagate them further up in the variable
            }
        }

        /// <summary>
        /// Recreates the timer if Stop has discarded it, subscribing the expiry handler again, then
        /// starts it. Calling Start on a running timer just calls StartTimer again.
        /// </summary>
        public void ConnectionWatchDogStart()
        {
            if (_WatchDogTimer == null)
            {
                _WatchDogTimer = new global::Common.Timer(TimeSpan.FromMilliseconds(_ConnectionWatchDogTimeOut * 1000));
                _WatchDogTimer.timerExpired += ConnectionStatusTimedOut;
            }
            _WatchDogTimer.StartTimer();
        }
        /// <summary>
        /// Reset works by discarding the timer and building a fresh one. This picks up the current
        /// ConnectionWatchDogTimeOut and starts a full new interval.
        /// </summary>
        public void ConnectionWatchDogReset()
        {
            ConnectionWatchDogStop();
            ConnectionWatchDogStart();
        }

        /// <summary>
        /// Stops the timer and drops the reference, so the next Start builds a new timer. The
        /// expiry handler is not removed from the dropped timer.
        /// </summary>
        public void ConnectionWatchDogStop()
        {
            if (_WatchDogTimer != null)
            {
                _WatchDogTimer.StopTimer();
                _WatchDogTimer = null;
            }
        }

        /// <summary>
        /// Forwards the timer's expiry with this model as the sender instead of the timer.
        /// </summary>
        public void ConnectionStatusTimedOut(object sender, EventArgs e)
        {
            WatchDogTimerTimedOut.Raise(this, EventArgs.Empty);
        }

        /// <summary>
        /// The finalizer is suppressed first because Dispose(true) performs all the cleanup the
        /// finalizer would otherwise attempt.
        /// </summary>
        public void Dispose()
        {
            GC.SuppressFinalize(this);
            Dispose(true);
        }

        /// <summary>
        /// Repeated calls are no-ops after the first; only explicit disposal unhooks the expiry
        /// handler and the side models' subscriptions, since a finalizer must not touch other
        /// managed objects.
        /// </summary>
        protected void Dispose(bool disposing)
        {
            if (isDisposed)
            {
                return;
            }

            if (disposing && _WatchDogTimer != null)
            {
                _WatchDogTimer.timerExpired -= ConnectionStatusTimedOut;
            }
            if (disposing)
            {
                LeftModel?.ReleaseSubscriptions();
                RightModel?.ReleaseSubscriptions();
            }
            isDisposed = true;
        }

        ~ConnectionStatusViewModel()
        {
            Dispose(false);
        }
    }

    /// <summary>
    /// Tracks one hearing instrument side during reconnection. It mirrors the connection manager's
    /// discover state, follows both instruments of the current hearing system, and sets progress,
    /// icon and tint colours for its own side.
    /// </summary>
    public class ProgressViewModel : MvxViewModel
	{
		private IHearingModel hearingModel;
        internal IHearingSystem hearingSystem;
        public IHearingInstrument HiLeft;
        public IHearingInstrument HiRight;
        /// <summary>
        /// The epsilon check suppresses notifications when the same progress value is assigned
        /// again.
        /// </summary>
        public double ProgressValue
        {
            get { return _ProgressValue; }
            set
            {
                if (Math.Abs(value - _ProgressValue) > double.Epsilon)
                {
                    _ProgressValue = value;
                    RaisePropertyChanged(() => ProgressValue);
                }
            }
        }
        private double _ProgressValue;

        /// <summary>
        /// Plain property with no notification. ConnectionStatusViewModel sets it only after
        /// construction, so work done in the constructor sees its default value.
        /// </summary>
        public HearingInstrumentSide ProgressSide { get; set; }

        public ConnectionManagerDiscoverState ProgressDiscoverState
        {
            get { return _ProgressDiscoverState; }
            set
            {
                if (value != _ProgressDiscoverState)
                {
                    _ProgressDiscoverState = value;
                    RaisePropertyChanged(() => ProgressDiscoverState);
                }
            }
        }

        private ConnectionManagerDiscoverState _ProgressDiscoverState;

        public ConnectionManagerDiscoverIdleStatus ProgressIdleStatus
        {
            get { return _ProgressIdleStatus; }
            set
            {
                if (value != _ProgressIdleStatus)
                {
                    _ProgressIdleStatus = value;
                    RaisePropertyChanged(() => ProgressIdleStatus);
                }
            }
        }

        private ConnectionManagerDiscoverIdleStatus _ProgressIdleStatus;

        public event EventHandler ReconnectIsInitiated;
        public event EventHandler ReconnectHasFinished;

        /// <summary>
        /// Resolved once in the constructor; it supplies the initial discover state and later
        /// DiscoverStateChanged callbacks.
        /// </summary>
        private IConnectionManager _ConnectionManager { get; set; }

        public GNColor ProgressBarTintColor
        {
            get { return _ProgressBarTintColor; }
            set
            {
                if (value != _ProgressBarTintColor)
                {
                    _ProgressBarTintColor = value;
                    RaisePropertyChanged(() => ProgressBarTintColor);
                }
            }
        }

        private GNColor _ProgressBarTintColor;

        public GNColor ProgressBarTrackTintColor
        {
            get { return _ProgressBarTrackTintColor; }
            set
            {
                if(value != _ProgressBarTrackTintColor)
                {
                    _ProgressBarTrackTintColor = value;
                    RaisePropertyChanged(() => ProgressBarTrackTintColor);
                }
            }
        }

        private GNColor _ProgressBarTrackTintColor;

        public GNColor SuccessIconColor
        {
            get { return SharedThemeManager.LightTheme.Element; }
        }

        public GNColor GreenSuccessIconColor
        {
            get { return SharedThemeManager.LightTheme.Success; }
        }

        public GNColor FailureIconColor
        {
            get { return SharedThemeManager.LightTheme.Alert; }
        }

        public GNColor HiImageIconColor
        {
            get { return _HiImageIconColor; }
            private set
            {
                if(value != _HiImageIconColor)
                {
                    _HiImageIconColor = value;
                    RaisePropertyChanged(() => HiImageIconColor);
                }
            }
        }

        private GNColor _HiImageIconColor;

        /// <summary>
        /// True from the moment the own side enters Connecting until the discover state goes idle
        /// or the hearing system is fully connected.
        /// </summary>
        private bool IsVisible;
        /// <summary>
        /// Last State value seen for the own side. Reconnect start is detected by comparing it with
        /// the next state.
        /// </summary>
        private HearingInstrumentState currentState;
        private ConnectionStatusViewModel ownerModel;
        private readonly IVoipManager _voipManager;
        public bool IsInLACall => _voipManager.IsInCall();
        public IconViewModel Icon { get; set; } = new IconViewModel();

        /// <summary>
        /// Reads the current discover state and idle status before subscribing, so the model starts
        /// in sync and then follows changes. It attaches to whatever hearing system is current at
        /// construction.
        /// </summary>
        public ProgressViewModel(ConnectionStatusViewModel owner)
        {
            ownerModel = owner;

            ProgressValue = 0.0;

            _ConnectionManager = Mvx.GetSingleton<IConnectionManager>();
            _voipManager = Mvx.Resolve<IVoipManager>();
            ProgressDiscoverState = _ConnectionManager.DiscoverState;
            ProgressIdleStatus = _ConnectionManager.DiscoverIdleStatus;
            _ConnectionManager.DiscoverStateChanged += OnConnectionManagerDiscoverStateChanged;

            hearingModel = Mvx.GetSingleton<IHearingModel>();
            hearingModel.CurrentHearingSystemChanged += OnCurrentHearingSystemChanged;
            AttachToHearingSystem(hearingModel.CurrentHearingSystem);

            // The backing fields are set directly, so no colour notifications fire during
            // construction.
            _HiImageIconColor = SuccessIconColor;
            _ProgressBarTrackTintColor = SuccessIconColor;
            _ProgressBarTintColor = SuccessIconColor;
        }

        ~ProgressViewModel()
        {
            DetachFromHearingSystem(hearingSystem);
        }

        /// <summary>
        /// Moves the PropertyChanged subscriptions from the old hearing system and its instruments
        /// to the new one.
        /// </summary>
        private void OnCurrentHearingSystemChanged(IHearingSystem oldHearingSystem, IHearingSystem newHearingSystem)
        {
            DetachFromHearingSystem(oldHearingSystem);
            AttachToHearingSystem(newHearingSystem);
        }

        /// <summary>
        /// Called by the owner's Dispose. It unhooks the singleton events and the current hearing
        /// system's instruments so these long-lived objects stop calling into this model.
        /// </summary>
        internal void ReleaseSubscriptions()
        {
            _ConnectionManager.DiscoverStateChanged -= OnConnectionManagerDiscoverStateChanged;
            hearingModel.CurrentHearingSystemChanged -= OnCurrentHearingSystemChanged;
            DetachFromHearingSystem(hearingSystem);
        }

        /// <summary>
        /// Subscribes to the system and to both instruments, not just the own side. The handlers
        /// need the other side's changes to detect full connection. The icon is chosen from
        /// ProgressSide as it is at this moment.
        /// </summary>
        private void AttachToHearingSystem(IHearingSystem newHearingSystem)
        {
            hearingSystem = newHearingSystem;
            HiLeft = hearingSystem.HILeft;
            HiRight = hearingSystem.HIRight;
            Icon.IconName = ProgressSide == HearingInstrumentSide.Left ? "con_hearingaid_left_m" : "con_hearingaid_right_m";
            hearingSystem.PropertyChanged += HsPropertyChanged;

            HiLeft.PropertyChanged += HiPropertyChanged;
            HiRight.PropertyChanged += HiPropertyChanged;
            // Raises change notifications for all properties so bindings re-read everything after
            // the underlying system changes.
            this.RaiseAllPropertiesChanged();
        }

        private void DetachFromHearingSystem(IHearingSystem oldHearingSystem)
        {
            oldHearingSystem.PropertyChanged -= HsPropertyChanged;
            oldHearingSystem.HILeft.PropertyChanged -= HiPropertyChanged;
            oldHearingSystem.HIRight.PropertyChanged -= HiPropertyChanged;
        }

        /// <summary>
        /// Returns the verdict and, as a side effect, switches all three colours to Alert or
        /// Element accordingly. Calling it therefore always refreshes the colours.
        /// </summary>
        public bool SomethingSeemsWrongWithHI()
        {
            var hi = hearingModel.CurrentHearingSystem.GetHearingInstrumentForSide(ProgressSide);
            // The first branch depends on the declaration order of HearingInstrumentState. For
            // example, a state of Connecting with ProgressValue 0 counts as wrong, while the same
            // state with ProgressValue 0.4 does not.
            var somethingSeemsWrong = (IsVisible && currentState < HearingInstrumentState.Connecting) ||
	            (hi.State != HearingInstrumentState.NotConnected
	             && hi.State != HearingInstrumentState.Connected
	             && ProgressValue <= 0);

            if (somethingSeemsWrong)
	        {
				HiImageIconColor = FailureIconColor;
				ProgressBarTintColor = FailureIconColor;
				ProgressBarTrackTintColor = FailureIconColor;
				return somethingSeemsWrong;
			}
			else
			{
				HiImageIconColor = SuccessIconColor;
				ProgressBarTintColor = SuccessIconColor;
				ProgressBarTrackTintColor = SuccessIconColor;
				return somethingSeemsWrong;
			}
		}
        /// <summary>
        /// Mirrors the manager's state into the bindable properties first, so the check below and
        /// any bindings see the new values.
        /// </summary>
        private void OnConnectionManagerDiscoverStateChanged(ConnectionManagerDiscoverState discoverState, ConnectionManagerDiscoverIdleStatus discoverIdleStatus)
        {
            ProgressDiscoverState = discoverState;
            ProgressIdleStatus = discoverIdleStatus;
            
            // If the paring state is idle, we have successfully connected to both quies and isOnHand. 
            // When this happens, we can dismiss the ConnectionStatusProgressView
            if (ProgressDiscoverState == ConnectionManagerDiscoverState.Idle && ProgressIdleStatus != ConnectionManagerDiscoverIdleStatus.NoCentralsFound)
            {
             	// An idle state with any outcome other than NoCentralsFound ends the reconnect.
             	// IsVisible is cleared before ReconnectHasFinished is raised.
             	IsVisible = false;
                ReconnectHasFinished.Raise(this, EventArgs.Empty);   
            }
            SomethingSeemsWrongWithHI();
        }

        /// <summary>
        /// Any change on the hearing system only triggers a recolour.
        /// </summary>
        private void HsPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            SomethingSeemsWrongWithHI();
        }

        /// <summary>
        /// Shared by both instruments, so the sender decides which side changed. State changes are
        /// handled for either side, and progress changes only for the own side.
        /// </summary>
        private void HiPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            var hi = sender as IHearingInstrument;
            if (e.PropertyName == PropertyUtility.GetPropertyName(() => hi.State))
            {
                //HI State changed.
                if (hi.Side == ProgressSide)
                {
                    // A reconnect starts only on the transition from NotConnected or BleConnecting
                    // to Connecting. Other transitions just update currentState.
                    if (currentState == HearingInstrumentState.NotConnected ||
                        currentState == HearingInstrumentState.BleConnecting)
                    {
                        if (hi.State == HearingInstrumentState.Connecting)
                        {
                            Icon.IconName = ProgressSide == HearingInstrumentSide.Left ? "con_hearingaid_left_m" : "con_hearingaid_right_m";
                            Icon.NormalColor = SuccessIconColor;
                            IsVisible = true;
                            ReconnectIsInitiated.Raise(this, EventArgs.Empty);
                        }
                    }
                    currentState = hi.State;
                }

                // Checked on a state change from either side, so finishing can be detected when
                // the other side is the last to connect. ReconnectHasFinished is raised even if
                // the icon was left unchanged.
                if (hearingSystem.HearingSystemFullyConnected())
                {
                    IsVisible = false;
                    // The check mark or denial icon is applied only when the own side's instrument
                    // changed. SomethingSeemsWrongWithHI may run twice here and recolours each
                    // time.
                    if (hi.Side == ProgressSide && !SomethingSeemsWrongWithHI())
                    {
                        Icon.IconName = "icon_dot_check_selected_s";
                        Icon.NormalColor = GreenSuccessIconColor;
                    }
                    else if (hi.Side == ProgressSide && SomethingSeemsWrongWithHI())
                    {
                        Icon.IconName = "icon_dot_denei_selected_m";
                        Icon.NormalColor = FailureIconColor;
                    }

                    ReconnectHasFinished.Raise(this, EventArgs.Empty);   
                }
            }
            else if (e.PropertyName == PropertyUtility.GetPropertyName(() => hi.ConnectingProgress) 
                     && hi.Side == ProgressSide)
            {
                ProgressValue = hi.ConnectingProgress;

                // Progress of 1.0 or more shows the green check and returns early, which skips the
                // final recolour.
                if(ProgressValue >= 1.0)
                {
                    Icon.IconName = "icon_dot_check_selected_s";
                    Icon.NormalColor = GreenSuccessIconColor;
                    return;
                }
            }
            
            // Reached after any state change and after progress below 1.0; it refreshes the tint
            // colours from the current state.
            SomethingSeemsWrongWithHI();
        }
    }
}

namespace Gandalf.ViewModels.Common.Pages {

	using Consent.ViewModels;
	using Gandalf.ROS.Common;

	/// <summary>
	/// Page element that shows a styled message label over a background colour and keeps a
	/// reference to the consent view model it belongs to.
	/// </summary>
	public class HtmlMessagePageElementViewModel : PageElementViewModel 
    {
        /// <summary>
        /// Builds the label and the background colour with RosStylingHelper, so every element made
        /// this way shares the same message styling.
        /// </summary>
        public static HtmlMessagePageElementViewModel CreateDefaultWithText(BaseConsentViewModel baseConsentViewModel, StringsIds text)
        {
            var result = new HtmlMessagePageElementViewModel()
            {
                BaseConsentViewModel = baseConsentViewModel,
                Message = RosStylingHelper.CreateMessageLabel(text),
                BackgroundColor = RosStylingHelper.MessageBackgroundColor
            };
            return result;
        }
    	public LabelViewModel Message { get; set; }

        public GNColor BackgroundColor { get; set; }

    	public BaseConsentViewModel BaseConsentViewModel { get; set; }
    }
}
