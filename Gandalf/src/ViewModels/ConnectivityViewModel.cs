/*
 * Turns the live state of a left and right hearing instrument into bindable screen state. That
 * state covers side icons, charging animations, connection pulses, streamer icons and labels,
 * Bluetooth and no-pairing overlays, and the dialogs opened by tapping them. The constructor
 * subscribes to the hearing model, the BLE manager, the charging manager and the receiver-in-ear
 * manager. Their events, and property changes on either instrument, funnel into
 * AnalyzeConnectivity. That method clears the issue flags through ResetIssues, rebuilds every
 * derived flag from the current instruments, battery levels and charging state, and finally raises
 * ConnectivityUpdated. HiLeft, HiRight and hearingSystem are swapped whenever the model's current
 * hearing system changes, and EvaluateHomeDisableState pushes a derived state into the
 * HomeViewModel singleton. Dispose removes the BLE, charging, receiver-in-ear and instrument
 * property-change handlers.
 */
using System;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Common;
using Gandalf.Classes;
using Gandalf.ReceiverInEar;
using Gandalf.ViewModels.Common;
using Gandalf.ViewModels.Common.Factories;
using Gandalf.ViewModels.Help;
using Gandalf.Managers.BondManager;
using MvvmCross.Core.ViewModels;
using CyveZo.App.Tracking;
using CyveZo.App.Tracking.Gandalf.Extensions;
using Resources;

namespace Gandalf.ViewModels
{
    using Model;
    using BLE;

    /// <summary>
    /// Disposable so that the handlers it adds to long-lived managers and instruments can be
    /// removed; a finalizer calls Dispose(false), which removes nothing.
    /// </summary>
    public class ConnectivityViewModel : MvxViewModel, IDisposable
    {
        /// <summary>
        /// Icon names returned by GetStreamerImage, chosen from the instrument's mix-in state,
        /// selected program slot, program category and environment id.
        /// </summary>
        private const String BTBImage = "con_phoneclip_m";
        private const String DAIImage = "con_dai_m";
        private const String CoilImage = "con_coil_m";
        private const String MiniMicImage = "con_minimic_m";
        private const String StreamerImage = "con_streamer_m";
        private const String PhoneIconImage = "con_phone_m";
        /// <summary>
        /// Side icon names; EvaluateLeftIconViewModel and EvaluateRightIconViewModel use the
        /// charging variant only when that side is charging and has no error.
        /// </summary>
        private const String _rightHiNormalImage = "con_hearingaid_right_m";
        private const String _rightHiChargingImage = "con_battery_charge_right_m";
        private const String _leftHiNormalImage = "con_hearingaid_left_m";
        private const String _leftHiChargingImage = "con_battery_charge_left_m";
        /// <summary>
        /// Icon used for both receiver-in-ear images built in the constructor.
        /// </summary>
        private const String _hiTransducerErrorImage = "con_alert_m";
        /// <summary>
        /// Identifier passed with the notification built in
        /// CreateBatteryLowMelodyPlayedNotification.
        /// </summary>
        public const string BatteryLowMelodyPlayedIdentifer = "GNBatteryLowMelodyPlayed";

        /// <summary>
        /// Asked by CheckBluetoothBonded whether the bond alert should be shown at all.
        /// </summary>
        private readonly IShowBondAlertUseCase ShowBondUseCase;

        /// <summary>
        /// Set just before the bond dialog opens and cleared by either of its buttons, so the
        /// repeated CheckBluetoothBonded calls (on focus and at the end of every
        /// AnalyzeConnectivity pass) do not open a second dialog while one is up.
        /// </summary>
        private bool bondDialogShown = false;

        /// <summary>
        /// Guards Dispose(bool) so the handlers are removed only on the first call.
        /// </summary>
        private bool isDisposed;

        private readonly IReceiverInEarManager _receiverInEarManager;
        private readonly RieErrorHandler _rieErrorHandler;
        private readonly ITracker _tracker;
        /// <summary>
        /// Held in a field so that Dispose can remove the exact delegate instance that was added to
        /// RieStatusChanged; a new lambda would not match it.
        /// </summary>
        private readonly EventHandler<RieStatusChangedEventArgs> _rieStatusChangedHandler;

        private IHearingModel hearingModel;
        /// <summary>
        /// Replaced by AttachToHearingSystem whenever the model's current hearing system changes;
        /// HiLeft and HiRight are its two instruments and are read by every evaluation method.
        /// </summary>
        internal IHearingSystem hearingSystem;
        public IHearingInstrument HiLeft;
        public IHearingInstrument HiRight;

        /// <summary>
        /// Created once in the constructor; this OK button carries a null command, while the two
        /// battery buttons wrap the empty handlers at the end of the dialog region.
        /// </summary>
        public DialogButtonViewModel DeviceOrHearingInstrumentIssueDialogOkButton;
        public DialogButtonViewModel BatteryDialogLearnMoreButton;
        public DialogButtonViewModel BatteryDialogCancelButton;

        /// <summary>
        /// Backing field for MainViewModel, whose setter also re-evaluates the home disable state.
        /// </summary>
        private MainViewModel mainViewModel;

        #region Properties

        /// <summary>
        /// This and the other auto-properties in this group raise no PropertyChanged. They are
        /// cleared by ResetIssues and set again on each AnalyzeConnectivity pass, which ends by
        /// raising ConnectivityUpdated.
        /// </summary>
        public bool LeftStreamerConnectionIssue { get; private set; }
        public bool RightStreamerConnectionIssue { get; private set; }
        public bool LeftConnectionIssue { get; private set; }
        public bool RightConnectionIssue { get; private set; }
        public bool UnsupportedButConnectedHearingAids { get; private set; }
        public bool NoPairedHearingAids { get; private set; }
        /// <summary>
        /// Set only by ResetIssues in this class, so it reads NotUsed after every pass.
        /// </summary>
        public WatchConnectivity WatchConnectionState { get; private set; }

        /// <summary>
        /// 0, 1 or 2, decided by AnalyzeConnectivity; 2 shows the left and right streamer items, 1
        /// shows the single centre streamer and 0 shows neither.
        /// </summary>
        public int NumberOfStreamers
        {
            get { return numberOfStreamers; }
            private set
            {
                // SetProperty stores and raises PropertyChanged only when the new value differs
                // from the stored one.
                this.SetProperty(ref numberOfStreamers, value);
            }
        }

        private int numberOfStreamers;

        /// <summary>
        /// Set in the one-streamer branch when the left side's streaming source has lost its
        /// device; it feeds CenterStreamerIssue.
        /// </summary>
        public bool LeftSingleStreamerConnectionIssue
        {
            get { return leftSingleStreamerConnectionIssue; }
            set
            {
                this.SetProperty(ref leftSingleStreamerConnectionIssue, value);
            }
        }

        private bool leftSingleStreamerConnectionIssue = false;

        public bool RightSingleStreamerConnectionIssue
        {
            get { return rightSingleStreamerConnectionIssue; }
            set
            {
                this.SetProperty(ref rightSingleStreamerConnectionIssue, value);
            }
        }

        private bool rightSingleStreamerConnectionIssue = false;

        /// <summary>
        /// Rebuilt as a new IconViewModel on each AnalyzeConnectivity pass from the right side's
        /// error and charging state.
        /// </summary>
        public IconViewModel RightHIImage
        {
            get { return rightHIImage; }
            private set
            {
                this.SetProperty(ref rightHIImage, value);
            }
        }

        private IconViewModel rightHIImage;

        public IconViewModel LeftHIImage
        {
            get { return leftHIImage; }
            private set
            {
                this.SetProperty(ref leftHIImage, value);
            }
        }

        private IconViewModel leftHIImage;

        /// <summary>
        /// Fixed error icon created in the constructor; no code in this class reassigns it.
        /// </summary>
        public IconViewModel RightRieImage
        {
            get { return rightRieImage; }
            private set
            {
                this.SetProperty(ref rightRieImage, value);
            }
        }

        private IconViewModel rightRieImage;

        public IconViewModel LeftRieImage
        {
            get { return leftRieImage; }
            private set
            {
                this.SetProperty(ref leftRieImage, value);
            }
        }

        private IconViewModel leftRieImage;

        /// <summary>
        /// Centre streamer image and label are filled only when NumberOfStreamers is 1 and the
        /// normal UI is active, and are cleared to empty strings by ResetIssues.
        /// </summary>
        public String CenterStreamerImage
        {
            get { return centerStreamerImage; }
            set
            {
                this.SetProperty(ref centerStreamerImage, value);
            }
        }

        private String centerStreamerImage;

        public String CenterStreamerLabel
        {
            get { return centerStreamerLabel; }
            set
            {
                this.SetProperty(ref centerStreamerLabel, value);
            }
        }

        private String centerStreamerLabel;

        /// <summary>
        /// True when either side has a single-streamer connection issue.
        /// </summary>
        public Boolean CenterStreamerIssue
        {
            get { return centerStreamerIssue; }
            set
            {
                this.SetProperty(ref centerStreamerIssue, value);
            }
        }

        private Boolean centerStreamerIssue;

        /// <summary>
        /// Per-side streamer label and image are filled only for the two-streamer layout.
        /// </summary>
        public String LeftStreamerLabel
        {
            get { return leftStreamerLabel; }
            set
            {
                this.SetProperty(ref leftStreamerLabel, value);
            }
        }

        private String leftStreamerLabel;

        public String RightStreamerLabel
        {
            get { return rightStreamerLabel; }
            set
            {
                this.SetProperty(ref rightStreamerLabel, value);
            }
        }

        private String rightStreamerLabel;

        public String LeftStreamerImage
        {
            get { return leftStreamerImage; }
            set
            {
                this.SetProperty(ref leftStreamerImage, value);
            }
        }

        private String leftStreamerImage;

        public String RightStreamerImage
        {
            get { return rightStreamerImage; }
            set
            {
                this.SetProperty(ref rightStreamerImage, value);
            }
        }

        private String rightStreamerImage;

        /// <summary>
        /// Set in the two-streamer branch when the left side shows a streaming source whose device
        /// is not connected.
        /// </summary>
        public Boolean LeftDoubleStreamerConnectionIssue
        {
            get { return leftDoubleStreamerConnectionIssue; }
            set
            {
                this.SetProperty(ref leftDoubleStreamerConnectionIssue, value);
            }
        }

        private Boolean leftDoubleStreamerConnectionIssue;

        public Boolean RightDoubleStreamerConnectionIssue
        {
            get { return rightDoubleStreamerConnectionIssue; }
            set
            {
                this.SetProperty(ref rightDoubleStreamerConnectionIssue, value);
            }
        }

        private Boolean rightDoubleStreamerConnectionIssue;

        /// <summary>
        /// Unlike the SetProperty setters above, this setter and the similar ones below raise
        /// PropertyChanged on every assignment, even when the value is unchanged, so each
        /// assignment made by AnalyzeConnectivity produces a notification.
        /// </summary>
        public bool LeftSideChargingVisible
        {
            get { return leftSideChargingVisible; }
            set
            {
                leftSideChargingVisible = value;
                RaisePropertyChanged(() => LeftSideChargingVisible);
            }
        }

        private bool leftSideChargingVisible = false;

        public bool RightSideChargingVisible
        {
            get { return rightSideChargingVisible; }
            set
            {
                rightSideChargingVisible = value;
                RaisePropertyChanged(() => RightSideChargingVisible);
            }
        }

        private bool rightSideChargingVisible = false;

        public bool LeftSideLabelVisible
        {
            get { return leftSideLabelVisible; }
            set
            {
                leftSideLabelVisible = value;
                RaisePropertyChanged(() => LeftSideLabelVisible);
            }
        }

        private bool leftSideLabelVisible = false;

        public bool RightSideLabelVisible
        {
            get { return rightSideLabelVisible; }
            set
            {
                rightSideLabelVisible = value;
                RaisePropertyChanged(() => RightSideLabelVisible);
            }
        }

        private bool rightSideLabelVisible = false;

        public bool LeftSideVisible
        {
            get { return leftSideVisible; }
            set
            {
                leftSideVisible = value;
                RaisePropertyChanged(() => LeftSideVisible);
            }
        }

        private bool leftSideVisible = false;

        public bool RightSideVisible
        {
            get { return rightSideVisible; }
            set
            {
                rightSideVisible = value;
                RaisePropertyChanged(() => RightSideVisible);
            }
        }

        private bool rightSideVisible = false;

        public bool LeftHIConnectionPulseVisible
        {
            get { return leftHIConnectionPulseVisible; }
            set
            {
                leftHIConnectionPulseVisible = value;
                RaisePropertyChanged(() => LeftHIConnectionPulseVisible);
            }
        }

        private bool leftHIConnectionPulseVisible = false;

        public bool RightHIConnectionPulseVisible
        {
            get { return rightHIConnectionPulseVisible; }
            set
            {
                rightHIConnectionPulseVisible = value;
                RaisePropertyChanged(() => RightHIConnectionPulseVisible);
            }
        }

        private bool rightHIConnectionPulseVisible = false;

        public bool LeftBatteryImageVisible
        {
            get { return leftBatteryImageVisible; }
            set
            {
                leftBatteryImageVisible = value;
                RaisePropertyChanged(() => LeftBatteryImageVisible);
            }
        }

        private bool leftBatteryImageVisible = false;

        /// <summary>
        /// Set by EvaluateReceiverDetectionState. It marks the left icon as an error, suppresses
        /// the left low-battery image and counts in IsThereSomethingWrong.
        /// </summary>
        public bool LeftReceiverDetectionErrorVisible
        {
            get { return leftReceiverDetectionErrorVisible; }
            set
            {
                this.SetProperty(ref leftReceiverDetectionErrorVisible, value);
            }
        }

        private bool leftReceiverDetectionErrorVisible = false;

        public bool RightBatteryImageVisible
        {
            get { return rightBatteryImageVisible; }
            set
            {
                rightBatteryImageVisible = value;
                RaisePropertyChanged(() => RightBatteryImageVisible);
            }
        }

        private bool rightBatteryImageVisible = false;

        public bool RightReceiverDetectionErrorVisible
        {
            get { return rightReceiverDetectionErrorVisible; }
            set
            {
                this.SetProperty(ref rightReceiverDetectionErrorVisible, value);
            }
        }

        private bool rightReceiverDetectionErrorVisible = false;

        /// <summary>
        /// Two-streamer layout items; AnalyzeConnectivity may clear them again after the layout
        /// choice when the Dooku mix-in overrides apply.
        /// </summary>
        public bool LeftStreamerItemsVisible
        {
            get { return leftStreamerItemsVisible; }
            set
            {
                leftStreamerItemsVisible = value;
                RaisePropertyChanged(() => LeftStreamerItemsVisible);
            }
        }

        private bool leftStreamerItemsVisible;

        public bool RightStreamerItemsVisible
        {
            get { return rightStreamerItemsVisible; }
            set
            {
                rightStreamerItemsVisible = value;
                RaisePropertyChanged(() => RightStreamerItemsVisible);
            }
        }

        private bool rightStreamerItemsVisible;

        public bool OneStreamerItemsVisible
        {
            get { return oneStreamerItemsVisible; }
            set
            {
                oneStreamerItemsVisible = value;
                RaisePropertyChanged(() => OneStreamerItemsVisible);
            }
        }

        private bool oneStreamerItemsVisible;

        /// <summary>
        /// Can be true only while OneStreamerItemsVisible is true; see the final assignments in
        /// AnalyzeConnectivity.
        /// </summary>
        public bool RightStreamerConnectionImageVisible
        {
            get { return rightStreamerConnectionImageVisible; }
            set
            {
                rightStreamerConnectionImageVisible = value;
                RaisePropertyChanged(() => RightStreamerConnectionImageVisible);
            }
        }

        private bool rightStreamerConnectionImageVisible;

        public bool LeftStreamerConnectionImageVisible
        {
            get { return leftStreamerConnectionImageVisible; }
            set
            {
                leftStreamerConnectionImageVisible = value;
                RaisePropertyChanged(() => LeftStreamerConnectionImageVisible);
            }
        }

        private bool leftStreamerConnectionImageVisible;

        public bool LeftStreamerConnectionPulseVisible
        {
            get { return leftStreamerConnectionPulseVisible; }
            set
            {
                leftStreamerConnectionPulseVisible = value;
                RaisePropertyChanged(() => LeftStreamerConnectionPulseVisible);
            }
        }

        private bool leftStreamerConnectionPulseVisible;

        public bool RightStreamerConnectionPulseVisible
        {
            get { return rightStreamerConnectionPulseVisible; }
            set
            {
                rightStreamerConnectionPulseVisible = value;
                RaisePropertyChanged(() => RightStreamerConnectionPulseVisible);
            }
        }

        private bool rightStreamerConnectionPulseVisible;

        /// <summary>
        /// NormalUIActive is computed from this flag, so a change to it is raised as well.
        /// </summary>
        public bool NoHearingAidsPairedImageVisible
        {
            get { return noHearingAidsPairedImageVisible; }
            set
            {
                noHearingAidsPairedImageVisible = value;
                RaisePropertyChanged(() => NoHearingAidsPairedImageVisible);
                RaisePropertyChanged(() => NormalUIActive);
            }
        }

        private bool noHearingAidsPairedImageVisible;

        public bool NoHearingAidsPairedLabelVisible
        {
            get { return noHearingAidsPairedLabelVisible; }
            set
            {
                noHearingAidsPairedLabelVisible = value;
                RaisePropertyChanged(() => NoHearingAidsPairedLabelVisible);
                RaisePropertyChanged(() => NormalUIActive);
            }
        }

        private bool noHearingAidsPairedLabelVisible;

        public bool BlueToothElementsVisible
        {
            get { return blueToothElementsVisible; }
            set
            {
                blueToothElementsVisible = value;
                RaisePropertyChanged(() => BlueToothElementsVisible);
            }
        }

        private bool blueToothElementsVisible;

        /// <summary>
        /// True only while neither the no-paired overlay image nor the Bluetooth-off elements are
        /// visible. AnalyzeConnectivity sets both flags before reading this, so the per-side and
        /// streamer visibility in the same pass follow the new value.
        /// </summary>
        public bool NormalUIActive
        {
            get { return !NoHearingAidsPairedImageVisible && !BlueToothElementsVisible; }
        }

        /// <summary>
        /// OnBLEStateChanged sets this from the BLE state alone. The AnalyzeConnectivity call that
        /// follows overwrites it, and that method also counts the app as enabled when the hearing
        /// model is not running on a device.
        /// </summary>
        public bool BlueToothEnabled { get; private set; }

        /// <summary>
        /// Copied from ChargingManager on each pass; the equality check means PropertyChanged fires
        /// only on a real change.
        /// </summary>
        public bool LeftSideIsCharging
        {
            get { return leftSideIsCharging; }
            private set
            {
                if (leftSideIsCharging == value)
                {
                    return;
                }

                leftSideIsCharging = value;
                RaisePropertyChanged(() => LeftSideIsCharging);
            }
        }

        private bool leftSideIsCharging;

        public bool RightSideIsCharging
        {
            get { return rightSideIsCharging; }
            private set
            {
                if (rightSideIsCharging == value)
                {
                    return;
                }

                rightSideIsCharging = value;
                RaisePropertyChanged(() => RightSideIsCharging);
            }
        }

        private bool rightSideIsCharging;

        /// <summary>
        /// True when no paired instrument reports NotCharging, so it is also true when there are no
        /// paired instruments.
        /// </summary>
        public bool SystemChargingState
        {
            get { return GetSystemChargingState(); }
        }

        /// <summary>
        /// Kept between passes so that AnalyzeConnectivity can compare the previous and the new
        /// level and open the battery dialog when a side drops to Empty.
        /// </summary>
        public BatteryLevel LeftBatteryLevel { get; private set; }
        public BatteryLevel RightBatteryLevel { get; private set; }

        /// <summary>
        /// True when the side is connected (state at or above Paired) and its selected program is a
        /// streaming program that is available.
        /// </summary>
        public bool LeftSideConnectedAndStreamerPaired { get; private set; }
        public bool RightSideConnectedAndStreamerPaired { get; private set; }

        /// <summary>
        /// Worked out in AnalyzeConnectivity: the side is connected and its program is the auto
        /// program in slot Program10, a Dai program with TSG disabled, or a Super400 program.
        /// </summary>
        public bool LeftSideConnectedAndInLegalAutoprogram { get; private set; }
        public bool RightSideConnectedAndInLegalAutoprogram { get; private set; }

        public bool DookuSpecialBtbCaseLeft { get; private set; }
        public bool DookuSpecialBtbCaseRight { get; private set; }

        public bool DookuMixInCaseIphoneLeft { get; private set; }
        public bool DookuMixInCaseIphoneRight { get; private set; }

        public bool DookuMixInCaseInCallLeft { get; private set; }
        public bool DookuMixInCaseInCallRight { get; private set; }

        /// <summary>
        /// False whenever the charging manager reports no charging support. Otherwise it is true
        /// only while at least one side charges and IsThereSomethingWrong finds nothing. For
        /// example, left charging with the right instrument Lost gives false, because
        /// RightConnectionIssue counts as wrong.
        /// </summary>
        public bool ShowCharging
        {
            get
            {
                    
                if(!this.ChargingManager.BatteryChargingSupported)
                {
                    return false;
                }
                if(LeftSideIsCharging || RightSideIsCharging)
                {
                    return !IsThereSomethingWrong();
                }
                return false;

            }
        }
        /// <summary>
        /// Neutral icon tint; EvaluateLeftIconViewModel and EvaluateRightIconViewModel use it when
        /// a side has neither an error nor a charge.
        /// </summary>
        public GNColor TextFontColor
        {
            get
            {
                return SharedThemeManager.DarkTheme.Background3;
            }
        }

        /// <summary>
        /// Tint for a side with an error; it takes precedence over the success tint.
        /// </summary>
        public GNColor DeviceFailureTintColor
        {
            get
            {
                return SharedThemeManager.DarkTheme.Alert;
            }
        }

        public GNColor DeviceSuccessTintColor
        {
            get
            {
                return SharedThemeManager.DarkTheme.Success;
            }
        }

        public GNColor ShowMeHowTitleNormalColor
        {
            get
            {
                return SharedThemeManager.DarkTheme.Element;
            }
        }

        public GNColor ShowMeHowTitleHighlightColor
        {
            get
            {
                return GNColor.WhiteColor;
            }
        }

        public LabelViewModel TurnOnBluetoothHeaderLabelModel
        {
            get { return this.turnOnBluetoothHeaderLabelModel; }
            set
            {
                this.turnOnBluetoothHeaderLabelModel = value;
                RaisePropertyChanged(() => TurnOnBluetoothHeaderLabelModel);
            }
        }

        private LabelViewModel turnOnBluetoothHeaderLabelModel;

        public LabelViewModel TurnOnBluetoothLabelModel
        {
            get { return this.turnOnBluetoothLabelModel; }
            set
            {
                this.turnOnBluetoothLabelModel = value;
                RaisePropertyChanged(() => TurnOnBluetoothLabelModel);
            }
        }

        private LabelViewModel turnOnBluetoothLabelModel;

        /// <summary>
        /// Raises PropertyChanged only when the string actually changes.
        /// </summary>
        public String BlueToothImageName
        {
            get { return this.blueToothImageName; }
            set
            {
                if (this.blueToothImageName != value)
                {
                    this.blueToothImageName = value;
                    RaisePropertyChanged(() => BlueToothImageName);
                }
            }
        }

        private String blueToothImageName;

        public String ShowMeHowTitle
        {
            get { return this.showMeHowTitle; }
            set
            {
                if (this.showMeHowTitle != value)
                {
                    this.showMeHowTitle = value;
                    RaisePropertyChanged(() => ShowMeHowTitle);
                }
            }
        }

        private String showMeHowTitle;

        public FontStyle ShowMeHowFontStyle
        {
            get
            {
                return SharedThemeManager.DarkTheme.FontStyles.Button1;
            }
        }

        /// <summary>
        /// A null hearingModel counts as demo mode; otherwise the model's DemoMode flag decides. In
        /// demo mode a disabled Bluetooth does not raise the Bluetooth overlay.
        /// </summary>
        public bool IsInDemoMode
        {
            get
            {
                return hearingModel == null ? true : hearingModel.DemoMode;
            }
        }

        /// <summary>
        /// Write-once: the setter ignores any assignment after the first non-null value, so the
        /// instance made in the constructor stays, and later updates go through its BatteryLevel,
        /// IsConnected and IsCharging properties.
        /// </summary>
        public AnimatedChargingViewModel LeftHIAnimatedCharging
        {
            get
            {
                return _leftHIAnimatedCharging;
            }
            set
            {
                if (_leftHIAnimatedCharging == null)
                {
                    _leftHIAnimatedCharging = value;
                    RaisePropertyChanged(() => LeftHIAnimatedCharging);
                }
            }
        }

        private AnimatedChargingViewModel _leftHIAnimatedCharging;

        public AnimatedChargingViewModel RightHIAnimatedCharging
        {
            get
            {
                return _rightHIAnimatedCharging;
            }
            set
            {
                if (_rightHIAnimatedCharging == null)
                {
                    _rightHIAnimatedCharging = value;
                    RaisePropertyChanged(() => RightHIAnimatedCharging);
                }
            }
        }

        private AnimatedChargingViewModel _rightHIAnimatedCharging;

        /// <summary>
        /// Write-once in the same way as the animated charging models; the constructor assigns all
        /// five pulse instances first, so later assignments have no effect.
        /// </summary>
        public AnimatedAlertViewModel LeftHIConnectionPulse
        {
            get
            {
                return _leftHIConnectionPulse;
            }
            set
            {
                if (_leftHIConnectionPulse == null)
                {
                    _leftHIConnectionPulse = value;
                    RaisePropertyChanged(() => LeftHIConnectionPulse);
                }
            }
        }

        private AnimatedAlertViewModel _leftHIConnectionPulse;

        public AnimatedAlertViewModel RightHIConnectionPulse
        {
            get
            {
                return _rightHIConnectionPulse;
            }
            set
            {
                if (_rightHIConnectionPulse == null)
                {
                    _rightHIConnectionPulse = value;
                    RaisePropertyChanged(() => RightHIConnectionPulse);
                }
            }
        }

        private AnimatedAlertViewModel _rightHIConnectionPulse;

        public AnimatedAlertViewModel LeftStreamerConnectionPulse
        {
            get
            {
                return _leftStreamerConnectionPulse;
            }
            set
            {
                if (_leftStreamerConnectionPulse == null)
                {
                    _leftStreamerConnectionPulse = value;
                    RaisePropertyChanged(() => LeftStreamerConnectionPulse);
                }
            }
        }

        private AnimatedAlertViewModel _leftStreamerConnectionPulse;

        public AnimatedAlertViewModel RightStreamerConnectionPulse
        {
            get
            {
                return _rightStreamerConnectionPulse;
            }
            set
            {
                if (_rightStreamerConnectionPulse == null)
                {
                    _rightStreamerConnectionPulse = value;
                    RaisePropertyChanged(() => RightStreamerConnectionPulse);
                }
            }
        }

        private AnimatedAlertViewModel _rightStreamerConnectionPulse;

        public AnimatedAlertViewModel WatchConnectionPulse
        {
            get
            {
                return _watchConnectionPulse;
            }
            set
            {
                if (_watchConnectionPulse == null)
                {
                    _watchConnectionPulse = value;
                    RaisePropertyChanged(() => WatchConnectionPulse);
                }
            }
        }

        private AnimatedAlertViewModel _watchConnectionPulse;

        /// <summary>
        /// Built in the constructor with its demo-mode part forced hidden.
        /// </summary>
        public HeaderViewModel HeaderViewModel
        {
            get;
            set;
        }

        /// <summary>
        /// Every assignment also recomputes the home disable state, because that state is pushed to
        /// the HomeViewModel singleton.
        /// </summary>
        public MainViewModel MainViewModel
        {
            get
            {
                return mainViewModel;
            }
            set
            {
                mainViewModel = value;
                EvaluateHomeDisableState();
            }
        }

        /// <summary>
        /// All commands are created in the constructor; the left and right battery commands and
        /// their rechargeable twins call the same ShowBatteriesLevelDialog, which picks the dialog
        /// from BatteryChargingSupported.
        /// </summary>
        public IMvxCommand ShowDeviceDialogCommand { get; set; }
        public IMvxCommand ShowHiDialogCommand { get; set; }
        public IMvxCommand ShowLeftBatteryDialogCommand { get; set; }
        public IMvxCommand ShowRightBatteryDialogCommand { get; set; }
        public IMvxCommand ShowMeHowCommand { get; private set; }
        public IMvxCommand ShowLeftRechargeableBatteryDialogCommand { get; private set; }
        public IMvxCommand ShowRightRechargeableBatteryDialogCommand { get; private set; }
        public IMvxCommand ShowLeftRieDialogCommand { get; private set; }
        public IMvxCommand ShowRightRieDialogCommand { get; private set; }

        #endregion

        /// <summary>
        /// Its state decides BlueToothEnabled, and its OnStateChanged event triggers a new
        /// AnalyzeConnectivity pass.
        /// </summary>
        protected IBLEManager BleManager { get; private set; }

        /// <summary>
        /// Source of battery levels, charging flags, charging support and the charging part of the
        /// home disable state; its status event drives UpdateChargingStatus.
        /// </summary>
        protected IChargingManager ChargingManager { get; private set; }

        /// <summary>
        /// Font styles used only to build the Bluetooth help page in ShowMeHowDialog.
        /// </summary>
        private FontStyle HeaderFonstyle = SharedThemeManager.LightTheme.FontStyles.CaptionLeft;
        private FontStyle TitleFonstyle = SharedThemeManager.LightTheme.FontStyles.Title;
        private FontStyle BodyFonstyle = SharedThemeManager.LightTheme.FontStyles.SmartButtonInactive;

        /// <summary>
        /// Raised at the end of every AnalyzeConnectivity pass and by OnConnectivityCharging;
        /// DemoModeUpdated is raised when the hearing system changes.
        /// </summary>
        public event EventHandler ConnectivityUpdated;
        public event EventHandler DemoModeUpdated;

        /// <summary>
        /// The order of steps matters. UI models and pulses are created first, the issue flags are
        /// reset, the hearing system is attached, and the managers are stored. The first
        /// AnalyzeConnectivity pass runs only after that, because it reads HiLeft, HiRight,
        /// BleManager and ChargingManager. The BLE and charging events are subscribed last.
        /// </summary>
        public ConnectivityViewModel(IHearingModel model,
            IBLEManager bleManager,
            IChargingManager chargingManager,
            IReceiverInEarManager rieManager,
            IShowBondAlertUseCase showBondUseCase,
            ITracker tracker)
        {
            // rieManager is checked up front because its RieStatusChanged event is subscribed
            // immediately below.
            if(rieManager == null) throw new ArgumentNullException("rieManager");

            this._receiverInEarManager = rieManager;
            // Any receiver-in-ear status change re-reads the status and, through
            // EvaluateReceiverDetectionState, runs a full AnalyzeConnectivity pass.
            this._rieStatusChangedHandler = (sender, e) => {
                this.EvaluateReceiverDetectionState();
            };
            this._receiverInEarManager.RieStatusChanged += this._rieStatusChangedHandler;
            // Built by the MvvmCross IoC container rather than passed in; it shows the
            // receiver-in-ear dialogs for the Left and Right RIE commands.
            this._rieErrorHandler = MvvmCross.Platform.Mvx.IocConstruct<RieErrorHandler>();
            this._tracker = tracker;

            // Assigned while the backing fields are still null, so the write-once setters accept
            // them and raise PropertyChanged.
            this.LeftHIConnectionPulse = new AnimatedAlertViewModel();
            this.RightHIConnectionPulse = new AnimatedAlertViewModel();
            this.LeftStreamerConnectionPulse = new AnimatedAlertViewModel();
            this.RightStreamerConnectionPulse = new AnimatedAlertViewModel();
            this.WatchConnectionPulse = new AnimatedAlertViewModel();

            this.DeviceOrHearingInstrumentIssueDialogOkButton = DialogViewModelInitArguments.CreateDefaultButton(new StringsIds("ConnectivityButtonOK"), null);
            this.BatteryDialogLearnMoreButton = DialogViewModelInitArguments.CreateDefaultButton(new StringsIds("ConnectivityBatteryStatusInfoButtonLearnMore"), new MvxCommand(BatteryAlerthandleLearnMore));
            this.BatteryDialogCancelButton = DialogViewModelInitArguments.CreateDefaultButton(new StringsIds("ConnectivityBatteryStatusInfoButtonCancel"), new MvxCommand(BatteryAlertHandleCancel));

            this.HeaderViewModel = HeaderViewModelFactory.CreateHeader(new StringsIds("TabBarStatusTitle"), ColorStyles.Dark);
            
            // The status header never shows the demo-mode indicator on this screen.
            this.HeaderViewModel.DemoModeViewModel.ForceHidden();

            ShowDeviceDialogCommand = new MvxCommand(DoShowDeviceDialog);
            ShowHiDialogCommand = new MvxCommand(DoShowHiDialog);
            ShowLeftBatteryDialogCommand = new MvxCommand(() => { this.ShowBatteriesLevelDialog(this.HiLeft); });
            ShowRightBatteryDialogCommand = new MvxCommand(() => { this.ShowBatteriesLevelDialog(this.HiRight); });
            ShowMeHowCommand = new MvxCommand(ShowMeHowDialog);
            ShowLeftRechargeableBatteryDialogCommand = new MvxCommand(() => { this.ShowBatteriesLevelDialog(this.HiLeft); });
            ShowRightRechargeableBatteryDialogCommand = new MvxCommand(() => { this.ShowBatteriesLevelDialog(this.HiRight); });
            // The RIE commands await the handler's dialog; the instrument passed in is not read by
            // the called methods, which use a fixed side.
            ShowLeftRieDialogCommand = new MvxCommand(async () => { await this.DoShowLeftRieDialogDialog(this.HiLeft); });
            ShowRightRieDialogCommand = new MvxCommand(async () => { await this.DoShowRightRieDialogDialog(this.HiRight); });

            var bluetoothHeaderStyle = SharedThemeManager.DarkTheme.FontStyles.ToolbarItemActiveCenter;
            // The header style copy gets a white text colour; the body label below takes its text
            // colour from the style's SelectedColor.
            bluetoothHeaderStyle.TextColor = GNColor.WhiteColor;
            this.TurnOnBluetoothHeaderLabelModel = new LabelViewModel
            {
                Text = new StringsIds("ErrorBluetoothHeader"),
                FontStyle = bluetoothHeaderStyle,
            };

            var bluetoothTurnOnStyle = SharedThemeManager.DarkTheme.FontStyles.TabActive;
            bluetoothTurnOnStyle.TextColor = bluetoothTurnOnStyle.SelectedColor;
            this.TurnOnBluetoothLabelModel = new LabelViewModel
            {
                Text = new StringsIds("ErrorBluetoothConnectionBody"),
                FontStyle = bluetoothTurnOnStyle,
            };

            this.BlueToothImageName = "icon_bluetooth_s";

            this.ShowMeHowTitle = Strings.BluetoothShowHowToEnableButtonText;

            this.LeftRieImage = new IconViewModel {IconName = _hiTransducerErrorImage, NormalColor = GNColor.Empty};
            this.RightRieImage = new IconViewModel {IconName = _hiTransducerErrorImage, NormalColor = GNColor.Empty};

            // Gives every issue flag a defined value before the hearing system is attached and any
            // handler can fire.
            ResetIssues();
            this.hearingModel = model;
            // On a hearing system switch, the old instruments are detached first so they stop
            // calling HiPropertyChanged. The new pair is then attached, and the screen, home state
            // and receiver state are recomputed before listeners learn of a possible demo-mode
            // change.
            this.hearingModel.CurrentHearingSystemChanged += (oldHearingSystem, newHearingSystem) =>
            {
                DetachFromHearingSystem(oldHearingSystem);

                AttachToHearingSystem(newHearingSystem);

                AnalyzeConnectivity();
                EvaluateHomeDisableState();
                EvaluateReceiverDetectionState();
                OnDemoModeUpdated();
            };

            // Attaches the initial hearing system directly, because the handler above fires only
            // on later changes.
            AttachToHearingSystem(hearingModel.CurrentHearingSystem);
                
            // Both managers must be set before the first AnalyzeConnectivity call below, which
            // dereferences them.
            this.BleManager = bleManager;
            this.ChargingManager = chargingManager;

            ShowBondUseCase = showBondUseCase;

            // Seeds the stored levels so the first pass compares the charging manager against
            // itself, and no battery dialog opens unless a level has dropped to Empty between
            // these two reads.
            LeftBatteryLevel = this.ChargingManager.LeftBatteryLevel;
            RightBatteryLevel = this.ChargingManager.RightBatteryLevel;
            LeftHIAnimatedCharging = new AnimatedChargingViewModel(LeftBatteryLevel);
            RightHIAnimatedCharging = new AnimatedChargingViewModel(RightBatteryLevel);

            // EvaluateReceiverDetectionState runs a second AnalyzeConnectivity pass of its own,
            // after setting the receiver flags that the icons read.
            AnalyzeConnectivity();
            EvaluateHomeDisableState();
            EvaluateReceiverDetectionState();

            // Subscribed only after the initial evaluation, so no BLE or charging event can arrive
            // against a half-built view model.
            BleManager.OnStateChanged += OnBLEStateChanged;

            this.ChargingManager.UpdateChargingStatusChanged += UpdateChargingStatus;
        }

        /// <summary>
        /// The passed state is ignored; the manager's current State is read instead, and the full
        /// pass that follows recomputes everything.
        /// </summary>
        private void OnBLEStateChanged(BLEState state)
        {
            BlueToothEnabled = (BleManager.State == BLEState.On);
            AnalyzeConnectivity();
        }
        /// <summary>
        /// Re-runs the bond check each time the screen gains focus; bondDialogShown keeps it from
        /// stacking dialogs.
        /// </summary>
        public void OnFocused()
        {
            CheckBluetoothBonded();
        }

        #region Hearing system

        /// <summary>
        /// Listens to the property changes of both instruments. Each
        /// battery-low melody event leads to one notification attempt.
        /// </summary>
        private void AttachToHearingSystem(IHearingSystem newHearingSystem)
        {
            // Instrument references are cached here and read by the evaluation methods in place of
            // hearingSystem.HILeft and hearingSystem.HIRight.
            hearingSystem = newHearingSystem;
            HiLeft = hearingSystem.HILeft;
            HiRight = hearingSystem.HIRight;

            HiLeft.PropertyChanged += HiPropertyChanged;
            HiRight.PropertyChanged += HiPropertyChanged;

            HiLeft.BatteryLowMelodyPlayed += () => { DoShowBatteryLowNotification(); };
            HiRight.BatteryLowMelodyPlayed += () => { DoShowBatteryLowNotification(); };
        }

        /// <summary>
        /// Removes the property-change handler from both instruments of the outgoing system, so a
        /// replaced pair no longer triggers passes.
        /// </summary>
        private void DetachFromHearingSystem(IHearingSystem oldHearingSystem)
        {
            oldHearingSystem.HILeft.PropertyChanged -= HiPropertyChanged;
            oldHearingSystem.HIRight.PropertyChanged -= HiPropertyChanged;
        }

        #endregion

        /// <summary>
        /// Clears the issue flags, the Dooku flags, the centre and side streamer labels and the
        /// streamer pulses. Each AnalyzeConnectivity pass therefore reports only what it finds
        /// itself, and a flag set in one pass never survives into the next.
        /// </summary>
        private void ResetIssues()
        {
            LeftStreamerConnectionIssue = false;
            LeftDoubleStreamerConnectionIssue = false;
            RightStreamerConnectionIssue = false;
            RightDoubleStreamerConnectionIssue = false;
            LeftSingleStreamerConnectionIssue = false;
            RightSingleStreamerConnectionIssue = false;
            LeftConnectionIssue = false;
            RightConnectionIssue = false;
            UnsupportedButConnectedHearingAids = false;
            NoPairedHearingAids = false;
            WatchConnectionState = WatchConnectivity.NotUsed;
            NumberOfStreamers = 0;
            LeftSideConnectedAndStreamerPaired = false;
            RightSideConnectedAndStreamerPaired = false;
            LeftSideConnectedAndInLegalAutoprogram = false;
            RightSideConnectedAndInLegalAutoprogram = false;
            DookuSpecialBtbCaseLeft = false;
            DookuSpecialBtbCaseRight = false;
            DookuMixInCaseIphoneLeft = false;
            DookuMixInCaseIphoneRight = false;
            CenterStreamerImage = "";
            CenterStreamerLabel = "";
            CenterStreamerIssue = false;
            LeftStreamerLabel = "";
            RightStreamerLabel = "";
            DookuMixInCaseInCallLeft = false;
            DookuMixInCaseInCallRight = false;
            RightStreamerConnectionPulseVisible = false;
            LeftStreamerConnectionPulseVisible = false;
        }

        /// <summary>
        /// Recomputes the screen in a fixed order: the connection and streamer classification per
        /// side, then Bluetooth and charging inputs, the battery-drop dialog, side icons, overlays,
        /// per-side visibility, streamer layout, Dooku overrides, streamer connection images, the
        /// bond check and finally ConnectivityUpdated. Later steps read flags written by earlier
        /// ones; for example, NormalUIActive depends on the overlay flags set midway, so reordering
        /// changes the outcome.
        /// </summary>
        private void AnalyzeConnectivity()
        {
            ResetIssues();
            // These locals stay false when no instrument is paired, so every later step derived
            // from them also leaves the sides unconnected.
            Boolean LeftSideConnected = false;
            Boolean RightSideConnected = false;
            Boolean LeftSideInLegalAutopprogram = false;
            Boolean RightSideInLegalAutopprogram = false;
            Boolean LeftSideInDaiOrTelecoil = false;
            Boolean RightSideInDaiOrTelecoil = false;

            // With no paired instrument the whole classification is skipped, and NumberOfStreamers
            // keeps the 0 set by ResetIssues.
            if (!hearingSystem.AnyPairedHearingInstruments())
            {
                NoPairedHearingAids = true;
            }
            else
            {
                // A side has a connection issue only when its instrument is Lost or Disconnected.
                LeftConnectionIssue = CheckConnectivityForHi(HiLeft);
                RightConnectionIssue = CheckConnectivityForHi(HiRight);

                var leftHi = HiLeft.GetSelectedProgram();
                var rightHi = HiRight.GetSelectedProgram();

                // Relies on enum order: any state ordered at or after Paired counts as connected.
                LeftSideConnected = (HiLeft.State >= HearingInstrumentState.Paired);
                RightSideConnected = (HiRight.State >= HearingInstrumentState.Paired);
                var HIsConnected = LeftSideConnected && RightSideConnected;

                LeftSideConnectedAndStreamerPaired = LeftSideConnected && leftHi.IsStreamingProgram && leftHi.IsAvailable;

                RightSideConnectedAndStreamerPaired = RightSideConnected && rightHi.IsStreamingProgram && rightHi.IsAvailable;

                // For example, an auto program in slot Program10 qualifies, a Dai program
                // qualifies only with TSG disabled, and a Super400 program qualifies in any slot,
                // as long as the side is connected.
                LeftSideConnectedAndInLegalAutoprogram = LeftSideConnected &&
                                                         ((leftHi.IsAutoProgram && HiLeft.SelectedProgramIndex == ProgramIndex.Program10) ||
                                                          (!leftHi.TSGEnabled && leftHi.Category == ProgramCategory.Dai) ||
                                                          leftHi.Category == ProgramCategory.Super400);

                RightSideConnectedAndInLegalAutoprogram = RightSideConnected &&
                                                         ((rightHi.IsAutoProgram && HiRight.SelectedProgramIndex == ProgramIndex.Program10) ||
                                                          (!rightHi.TSGEnabled && rightHi.Category == ProgramCategory.Dai) ||
                                                          rightHi.Category == ProgramCategory.Super400);

                // Matches the selected program's environment id against the DAI and the two
                // telecoil ids; unlike the flags above, this is not gated on the side being
                // connected.
                LeftSideInDaiOrTelecoil = leftHi.UnifiedEnvironmentId == HearingGlobals.DAIUnifiedEnvironmentId || leftHi.UnifiedEnvironmentId == HearingGlobals.TelecoilLoopUnifiedEnvironmentId || leftHi.UnifiedEnvironmentId == HearingGlobals.TelecoilPhoneUnifiedEnvironmentId;
                RightSideInDaiOrTelecoil = rightHi.UnifiedEnvironmentId == HearingGlobals.DAIUnifiedEnvironmentId || rightHi.UnifiedEnvironmentId == HearingGlobals.TelecoilLoopUnifiedEnvironmentId || rightHi.UnifiedEnvironmentId == HearingGlobals.TelecoilPhoneUnifiedEnvironmentId;
                // When either side supports mix-in, the two local legal-autoprogram flags become
                // false. Legal autoprograms then stop counting in the single-streamer issue checks
                // and in the streamer connection images, although the public flags keep their
                // values.
                var isOneMixInSupported = HiLeft.MixInSupported || HiRight.MixInSupported;
                
                LeftSideInLegalAutopprogram = LeftSideConnectedAndInLegalAutoprogram && !isOneMixInSupported;

                RightSideInLegalAutopprogram = RightSideConnectedAndInLegalAutoprogram && !isOneMixInSupported;

                // The Dooku flags need platform Dooku or later, mix-in support, a connected
                // side and a specific mix-in state. SpecialBtb needs MasterDataSync.
                // MixInCaseIphone needs BtBSync with no call in progress. MixInCaseInCall needs
                // any mix-in state other than None during a call.
                DookuSpecialBtbCaseLeft = HiLeft.Info.ProductInfo.Platform >= ProductInformationPlatform.Dooku && HiLeft.MixInSupported && HiLeft.MixInState == HIMixInState.MasterDataSync && LeftSideConnected; 
                DookuSpecialBtbCaseRight = HiRight.Info.ProductInfo.Platform >= ProductInformationPlatform.Dooku && HiRight.MixInSupported && HiRight.MixInState == HIMixInState.MasterDataSync && RightSideConnected;

                DookuMixInCaseIphoneLeft = HiLeft.Info.ProductInfo.Platform >= ProductInformationPlatform.Dooku && HiLeft.MixInSupported && HiLeft.MixInState == HIMixInState.BtBSync
                    && LeftSideConnected && !GetInCallState();
                DookuMixInCaseIphoneRight = HiRight.Info.ProductInfo.Platform >= ProductInformationPlatform.Dooku && HiRight.MixInSupported && HiRight.MixInState == HIMixInState.BtBSync
                    && RightSideConnected && !GetInCallState();

                DookuMixInCaseInCallLeft = HiLeft.Info.ProductInfo.Platform >= ProductInformationPlatform.Dooku && HiLeft.MixInSupported && HiLeft.MixInState != HIMixInState.None
                    && LeftSideConnected && GetInCallState();
                DookuMixInCaseInCallRight = HiRight.Info.ProductInfo.Platform >= ProductInformationPlatform.Dooku && HiRight.MixInSupported && HiRight.MixInState != HIMixInState.None
                    && RightSideConnected && GetInCallState();

                // The streamer layout is worked out only when at least one side shows a streaming
                // source, a legal autoprogram, a SpecialBtb case or an iPhone mix-in case; the
                // in-call flags alone do not enter it.
                if (LeftSideConnectedAndStreamerPaired || RightSideConnectedAndStreamerPaired ||
                    LeftSideConnectedAndInLegalAutoprogram || RightSideConnectedAndInLegalAutoprogram || 
                    DookuSpecialBtbCaseLeft || DookuSpecialBtbCaseRight || DookuMixInCaseIphoneLeft || DookuMixInCaseIphoneRight)
                {
                    // Two streamers when both sides are connected and show different sources. One
                    // side streams while the other is in a legal autoprogram, or exactly one side
                    // is in SpecialBtb, or both stream or both run legal autoprograms with
                    // programs that differ by name or index. Example: left streaming program "A"
                    // in slot 3 and right auto program in Program10 gives 2.
                    if (HIsConnected &&
                        ((LeftSideConnectedAndStreamerPaired && (RightSideConnectedAndInLegalAutoprogram || DookuSpecialBtbCaseLeft != DookuSpecialBtbCaseRight)) ||
                         ((LeftSideConnectedAndInLegalAutoprogram || DookuSpecialBtbCaseLeft != DookuSpecialBtbCaseRight) && RightSideConnectedAndStreamerPaired)
                         || (LeftSideConnectedAndStreamerPaired && RightSideConnectedAndStreamerPaired && !IsSameProgram(leftHi, rightHi))
                         || (LeftSideConnectedAndInLegalAutoprogram && RightSideConnectedAndInLegalAutoprogram &&
                             !IsSameProgram(leftHi, rightHi))))
                    {
                        NumberOfStreamers = 2;

                        // The side has a streamer issue when it shows a streaming or
                        // legal-autoprogram source but its device is not connected; the pulse
                        // follows the issue flag.
                        if ((LeftSideConnectedAndStreamerPaired || LeftSideConnectedAndInLegalAutoprogram) && !HiLeft.IsDeviceConnected) // update paired and streaming
                        {
                            LeftStreamerConnectionIssue = true;
                            LeftDoubleStreamerConnectionIssue = true;
                            LeftStreamerConnectionPulseVisible = true;
                        }
                        else
                        {
                            LeftDoubleStreamerConnectionIssue = false;
                            LeftStreamerConnectionPulseVisible = false;

                        }

                        if ((RightSideConnectedAndStreamerPaired || RightSideConnectedAndInLegalAutoprogram) && !HiRight.IsDeviceConnected) // update paired and streaming
                        {
                            RightStreamerConnectionIssue = true;
                            RightDoubleStreamerConnectionIssue = true;
                            RightStreamerConnectionPulseVisible = true;
                        }
                        else
                        {
                            RightDoubleStreamerConnectionIssue = false;
                            RightStreamerConnectionPulseVisible = false;
                        }
                    }
                    else if (HIsConnected && IsOneSideInMixInOtherRegularStreaming())
                    {
                        NumberOfStreamers = 2;
                        if ((LeftSideConnectedAndStreamerPaired || LeftSideConnectedAndInLegalAutoprogram) && !HiLeft.IsDeviceConnected)
                        {
                            // update paired and streaming
                            LeftStreamerConnectionIssue = true;
                            LeftDoubleStreamerConnectionIssue = true;
                        }
                        else
                        LeftStreamerConnectionPulseVisible = false;

                        if ((RightSideConnectedAndStreamerPaired || RightSideConnectedAndInLegalAutoprogram) && !HiRight.IsDeviceConnected)
                        {
                            // update paired and streaming
                            RightStreamerConnectionIssue = true;
                            RightDoubleStreamerConnectionIssue = true;
                        }
                        else
                        RightStreamerConnectionPulseVisible = false;
                    }
                    else
                    {
                        // One streamer by default, reset to 0 when a side is in the iPhone or
                        // in-call mix-in case and neither side is in SpecialBtb. For example, left
                        // in BtBSync with no call and no MasterDataSync on either side gives 0.
                        NumberOfStreamers = 1;

                        if (((DookuMixInCaseIphoneLeft || DookuMixInCaseIphoneRight) && (!DookuSpecialBtbCaseLeft && !DookuSpecialBtbCaseRight)) ||
                            ((DookuMixInCaseInCallLeft || DookuMixInCaseInCallRight) && (!DookuSpecialBtbCaseLeft && !DookuSpecialBtbCaseRight)))
                                NumberOfStreamers = 0;

                        // Left single-streamer issue: the left side streams or runs a legal
                        // autoprogram (counted only without mix-in support), its device is not
                        // connected, and it is not in MasterDataSync.
                        if ((LeftSideInLegalAutopprogram || LeftSideConnectedAndStreamerPaired || LeftSideInDaiOrTelecoil) &&
                            (LeftSideConnectedAndStreamerPaired || LeftSideInLegalAutopprogram) &&
                            !HiLeft.IsDeviceConnected && HiLeft.MixInState != HIMixInState.MasterDataSync)
                        {
                            LeftStreamerConnectionIssue = true;
                            LeftSingleStreamerConnectionIssue = true;
                        }

                        // The right side follows the same rule as the left.
                        if (RightSideInLegalAutopprogram || RightSideConnectedAndStreamerPaired)
                        {
                            if ((RightSideConnectedAndStreamerPaired || RightSideInLegalAutopprogram) &&
                                !HiRight.IsDeviceConnected && HiRight.MixInState != HIMixInState.MasterDataSync)
                            {
                                RightStreamerConnectionIssue = true;
                                RightSingleStreamerConnectionIssue = true;
                            }
                                
                        }

                        CenterStreamerIssue = LeftSingleStreamerConnectionIssue || RightSingleStreamerConnectionIssue;

                        // A streamer pulse shows only when the instrument itself is connected, so
                        // a Lost or Disconnected side shows its own connection pulse instead. The
                        // non-short-circuit & gives the same result as && here.
                        if (LeftStreamerConnectionIssue & !LeftConnectionIssue)
                        {
                            LeftStreamerConnectionPulseVisible = true;
                        }
                        else
                        {
                            LeftStreamerConnectionPulseVisible = false;
                        }

                        if (RightStreamerConnectionIssue & !RightConnectionIssue)
                        {
                            RightStreamerConnectionPulseVisible = true;
                        }
                        else
                        {
                            RightStreamerConnectionPulseVisible = false;
                        }
                    }
                }
            }

            // Off-device runs always count as enabled; on a device the BLE state must be On.
            BlueToothEnabled = !hearingModel.RunningInDevice || BleManager.State == BLEState.On;
            // Charging flags are read before the icons and the battery dialog check, because both
            // depend on them.
            RightSideIsCharging = this.ChargingManager.RightSideIsCharging;
            LeftSideIsCharging = this.ChargingManager.LeftSideIsCharging;

            // The previous pass's levels are kept so that a fresh drop into Empty can be detected
            // below.
            var OldLeftBatteryLevel = LeftBatteryLevel;
            var OldRightBatteryLevel = RightBatteryLevel;
            LeftBatteryLevel = this.ChargingManager.LeftBatteryLevel;
            RightBatteryLevel = this.ChargingManager.RightBatteryLevel;

            // Opens a dialog only when a side has just dropped to Empty and is not charging; the
            // left side wins when both drop in the same pass. Example: left goes from Half to
            // Empty while not charging, so the left dialog opens.
            if (this.GetHearingInstrumentToShowBatteriesLevelDialogFor(OldLeftBatteryLevel, OldRightBatteryLevel) != null)
            {
                this.ShowBatteriesLevelDialog(this.GetHearingInstrumentToShowBatteriesLevelDialogFor(OldLeftBatteryLevel, OldRightBatteryLevel));
            }

            // Icons are rebuilt after the charging flags, battery levels and receiver flags are
            // current, since each icon reads all three.
            LeftHIImage = EvaluateLeftIconViewModel();
            RightHIImage = EvaluateRightIconViewModel();

            // Pushes this pass's values into the write-once animated charging models.
            LeftHIAnimatedCharging.BatteryLevel = LeftBatteryLevel;
            RightHIAnimatedCharging.BatteryLevel = RightBatteryLevel;
            LeftHIAnimatedCharging.IsConnected = LeftSideConnected;
            RightHIAnimatedCharging.IsConnected = RightSideConnected;
            LeftHIAnimatedCharging.IsCharging = LeftSideIsCharging;
            RightHIAnimatedCharging.IsCharging = RightSideIsCharging;

            // The overlay image covers three cases: unsupported instruments, no pairing, and
            // Bluetooth off outside demo mode. The label below covers only the first two.
            if (UnsupportedButConnectedHearingAids || NoPairedHearingAids || (!IsInDemoMode && !BlueToothEnabled))
            {
                NoHearingAidsPairedImageVisible = true;
            }
            else
            {
                NoHearingAidsPairedImageVisible = false;
            }

            if (UnsupportedButConnectedHearingAids || NoPairedHearingAids)
            {
                NoHearingAidsPairedLabelVisible = true;
            }
            else
            {
                NoHearingAidsPairedLabelVisible = false;
            }

            if (!IsInDemoMode && !BlueToothEnabled)
            {
                BlueToothElementsVisible = true;
            }
            else
            {
                BlueToothElementsVisible = false;
            }

            // A side appears once its instrument has left InitialState and the normal UI is
            // active. Exactly one of the charging view or the text label is then visible, chosen
            // by BatteryChargingSupported.
            if (HiLeft.State != HearingInstrumentState.InitialState && NormalUIActive)
            {
                LeftSideVisible = true;
                LeftSideChargingVisible = (HiLeft.BatteryChargingSupported) && LeftSideVisible;
                LeftSideLabelVisible = (!HiLeft.BatteryChargingSupported) && LeftSideVisible;
            }
            else
            {
                LeftSideVisible = false;
                LeftSideChargingVisible = false;
                LeftSideLabelVisible = false;
            }

            if (HiRight.State != HearingInstrumentState.InitialState && NormalUIActive)
            {
                RightSideVisible = true;
                RightSideChargingVisible = (HiRight.BatteryChargingSupported) && RightSideVisible;
                RightSideLabelVisible = (!HiRight.BatteryChargingSupported) && RightSideVisible;
            }
            else
            {
                RightSideVisible = false;
                RightSideChargingVisible = false;
                RightSideLabelVisible = false;
            }

            // A connected side with a connection issue shows the pulse. Otherwise the low-battery
            // image shows only for a non-rechargeable instrument at a low, non-empty level with no
            // receiver error.
            if (HiLeft.State != HearingInstrumentState.InitialState && NormalUIActive)
            {
                if (LeftConnectionIssue)
                {
                    LeftHIConnectionPulseVisible = true;
                }
                else
                {
                    LeftHIConnectionPulseVisible = false;

                    if (ShouldTintBatteriesDueToLevel(LeftBatteryLevel) && !HiLeft.BatteryChargingSupported && !LeftReceiverDetectionErrorVisible)
                    {
                        LeftBatteryImageVisible = true;
                    }
                    else
                    {
                        LeftBatteryImageVisible = false;
                    }
                }
            }
            else
            {
                LeftHIConnectionPulseVisible = false;
            }

            if (HiRight.State != HearingInstrumentState.InitialState && NormalUIActive)
            {
                if (RightConnectionIssue)
                {
                    RightHIConnectionPulseVisible = true;
                }
                else
                {
                    RightHIConnectionPulseVisible = false;

                    if (ShouldTintBatteriesDueToLevel(RightBatteryLevel) && !HiRight.BatteryChargingSupported && !RightReceiverDetectionErrorVisible)
                    {
                        RightBatteryImageVisible = true;
                    }
                    else
                    {
                        RightBatteryImageVisible = false;
                    }
                }
            }
            else
            {
                RightHIConnectionPulseVisible = false;
            }

            // Streamer items appear only with the normal UI active; without it, or with 0
            // streamers, all three streamer groups are hidden.
            if (NumberOfStreamers == 2 && NormalUIActive)
            {
                LeftStreamerItemsVisible = true;
                RightStreamerItemsVisible = true;
                OneStreamerItemsVisible = false;

                LeftStreamerLabel = GetStreamerLabel(HiLeft);
                RightStreamerLabel = GetStreamerLabel(HiRight);

                LeftStreamerImage = GetStreamerImage(HiLeft, HiLeft.GetSelectedProgram());
                RightStreamerImage = GetStreamerImage(HiRight, HiRight.GetSelectedProgram());
            }
            else if (NumberOfStreamers == 1 && NormalUIActive)
            {
                LeftStreamerItemsVisible = false;
                RightStreamerItemsVisible = false;
                OneStreamerItemsVisible = true;

                // Picks the side whose program feeds the centre streamer. With both sides
                // connected, the left is used if it is in the in-call mix-in case, streams or runs
                // a legal autoprogram, and the right otherwise; with one side connected, that side
                // is used; with neither, the right.
                IHearingInstrument toUse = null;
                if (LeftSideConnected && RightSideConnected)
                {
                    toUse = (DookuMixInCaseInCallLeft || LeftSideConnectedAndStreamerPaired || LeftSideConnectedAndInLegalAutoprogram) ? HiLeft : HiRight;
                }
                else
                {
                    toUse = LeftSideConnected ? HiLeft : HiRight;
                }

                CenterStreamerLabel = GetStreamerLabel(toUse);

                CenterStreamerImage = GetStreamerImage(toUse, toUse.GetSelectedProgram());
            }
            else
            {
                LeftStreamerItemsVisible = false;
                RightStreamerItemsVisible = false;
                OneStreamerItemsVisible = false;
            }

            // A side in the in-call or iPhone mix-in case loses its streamer items and pulse
            // unless it is also in SpecialBtb. This runs after the layout choice, so it overrides
            // it.
            if (DookuMixInCaseInCallLeft || DookuMixInCaseIphoneLeft)
            {
                if (!DookuSpecialBtbCaseLeft)
                {
                    LeftStreamerItemsVisible = false;
                    LeftStreamerConnectionPulseVisible = false;
                }
            }
            if (DookuMixInCaseInCallRight || DookuMixInCaseIphoneRight)
            {
                if (!DookuSpecialBtbCaseRight)
                {
                    RightStreamerItemsVisible = false;
                    RightStreamerConnectionPulseVisible = false;
                }
            }

            // When both sides share the in-call or the iPhone mix-in case, every streamer item and
            // pulse is hidden, regardless of NumberOfStreamers.
            if ((DookuMixInCaseInCallLeft && DookuMixInCaseInCallRight && !DookuSpecialBtbCaseRight) ||
                (DookuMixInCaseIphoneLeft && DookuMixInCaseIphoneRight && !DookuSpecialBtbCaseLeft))
            {
                OneStreamerItemsVisible = false;
                LeftStreamerItemsVisible = false;
                RightStreamerItemsVisible = false;
                LeftStreamerConnectionPulseVisible = false;
                RightStreamerConnectionPulseVisible = false;
            }

            // Connection images appear only in the one-streamer layout, for a connected side
            // without a connection issue that is in SpecialBtb, streams, runs a legal autoprogram
            // (mix-in gated) or is in DAI or telecoil.
            RightStreamerConnectionImageVisible = OneStreamerItemsVisible && !RightConnectionIssue && RightSideConnected &&
                                                  (DookuSpecialBtbCaseRight || (RightSideInLegalAutopprogram || RightSideConnectedAndStreamerPaired) || RightSideInDaiOrTelecoil);
            LeftStreamerConnectionImageVisible = OneStreamerItemsVisible && !LeftConnectionIssue && LeftSideConnected &&
                                                 (DookuSpecialBtbCaseLeft || (LeftSideInLegalAutopprogram || LeftSideConnectedAndStreamerPaired || LeftSideInDaiOrTelecoil));

            // Run on every pass; bondDialogShown and the use case decide whether a dialog actually
            // appears.
            CheckBluetoothBonded();

            this.OnConnectivityUpdated();
        }

        /// <summary>
        /// Resolves the call manager on each call and reports no call when the resolved instance is
        /// null.
        /// </summary>
        private Boolean GetInCallState()
        {
            var callManager = MvvmCross.Platform.Mvx.GetSingleton<Gandalf.Managers.CallManager.ICallManager>();
            return callManager != null && callManager.IsInCall;
        }

        /// <summary>
        /// True when exactly one side is in the SpecialBtb case and at least one side streams.
        /// </summary>
        private Boolean IsOneSideInMixInOtherRegularStreaming()
        {
            return IsOnlyOneSideInMixIn() && IsStreaming();
        }

        private Boolean IsOnlyOneSideInMixIn()
        {
            return (!DookuSpecialBtbCaseLeft && DookuSpecialBtbCaseRight) || (DookuSpecialBtbCaseLeft && !DookuSpecialBtbCaseRight);
        }

        private Boolean IsStreaming()
        {
            return LeftSideConnectedAndStreamerPaired || RightSideConnectedAndStreamerPaired;
        }

        /// <summary>
        /// True when any streamer or connection issue flag, unsupported or missing pairing, or
        /// receiver-detection error is set, or when a side is Empty and not charging. An Empty side
        /// that is charging does not count.
        /// </summary>
        public bool IsThereSomethingWrong()
        {
            if (LeftStreamerConnectionIssue || RightStreamerConnectionIssue ||
                LeftConnectionIssue || RightConnectionIssue ||
                UnsupportedButConnectedHearingAids ||
                NoPairedHearingAids ||
                LeftReceiverDetectionErrorVisible || RightReceiverDetectionErrorVisible ||
                ((LeftBatteryLevel == BatteryLevel.Empty && !LeftSideIsCharging) ||
                 (RightBatteryLevel == BatteryLevel.Empty && !RightSideIsCharging)))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Only the listed instrument properties trigger work; any other property name is ignored.
        /// State, BatteryLevel and BatteryChargerState also refresh the home disable state, and
        /// only State feeds the connection tracking.
        /// </summary>
        private void HiPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            IHearingInstrument hi = sender as IHearingInstrument;

            if (e.PropertyName == PropertyUtility.GetPropertyName(() => hi.State))
            {
                AnalyzeConnectivity();
                EvaluateHomeDisableState();
                TrackConnectionState();
            }
            else if (e.PropertyName == PropertyUtility.GetPropertyName(() => hi.HasDevice))
            {
                AnalyzeConnectivity();
            }
            else if (e.PropertyName == PropertyUtility.GetPropertyName(() => hi.IsDeviceConnected))
            {
                AnalyzeConnectivity();
            }
            else if (e.PropertyName == PropertyUtility.GetPropertyName(() => hi.BatteryLevel))
            {
                AnalyzeConnectivity();
                EvaluateHomeDisableState();
            }
            else if (e.PropertyName == PropertyUtility.GetPropertyName(() => hi.SelectedProgramIndex))
            {
                AnalyzeConnectivity();
            }
            else if (e.PropertyName == PropertyUtility.GetPropertyName(() => hi.MixInState))
            {
                AnalyzeConnectivity();
            }
            else if(e.PropertyName == PropertyUtility.GetPropertyName(() => hi.BatteryChargingSupported))
            {
                AnalyzeConnectivity();
            }
            else if(e.PropertyName == PropertyUtility.GetPropertyName(() => hi.BatteryChargerState))
            {
                AnalyzeConnectivity();
                EvaluateHomeDisableState();
            }
        }

        /// <summary>
        /// Sends a user-profile event only when "any instrument connected and none charging" flips.
        /// The property starts false, so the first call sends an event only if the value is true.
        /// </summary>
        private void TrackConnectionState()
        {
            var isConnectedNotCharging = hearingSystem.AnyConnectedHearingInstruments() && !hearingSystem.IsHIsCharging();
            if(isConnectedNotCharging != ConnectedNotCharging)
            {
                ConnectedNotCharging = isConnectedNotCharging;
                _tracker.UserProfileEvent().SetUserProfile(ConnectedNotCharging.ToString(), CyveZo.App.Tracking.Gandalf.Events.UserProfile.ConnectedNotCharging);
            }
        }

        public Boolean ConnectedNotCharging { get; private set; }

        /// <summary>
        /// Returns false at the first paired instrument that reports NotCharging; with no paired
        /// instruments the loop is skipped and the result is true.
        /// </summary>
        private Boolean GetSystemChargingState()
        {
            foreach(var hi in hearingSystem.GetPairedHearingInstruments())
            {
                if(hi.BatteryChargerState == HIBatteryChargerState.NotCharging)
                {
                    return false;
                }
            }
            return true;
        }

        public void OnConnectivityUpdated()
        {
            EventExtensions.Raise(ConnectivityUpdated, this, EventArgs.Empty);
        }

        /// <summary>
        /// Raises the same ConnectivityUpdated event as OnConnectivityUpdated, with no separate
        /// charging event.
        /// </summary>
        public void OnConnectivityCharging()
        {
            EventExtensions.Raise(ConnectivityUpdated, this, EventArgs.Empty);
        }

        public void OnDemoModeUpdated()
        {
            EventExtensions.Raise(DemoModeUpdated, this, EventArgs.Empty);
        }

        /// <summary>
        /// Writes into the HomeViewModel singleton; SetHomeDisableState gives the charging
        /// manager's state priority over connection issues.
        /// </summary>
        private void EvaluateHomeDisableState()
        {
            MvvmCross.Platform.Mvx.GetSingleton<HomeViewModel>().DisableStateModel.HomeDisableState = SetHomeDisableState();
        }

        /// <summary>
        /// An error is a connection issue, an empty rechargeable battery, or a receiver-detection
        /// error, and the error tint beats the charging tint. Example: charging with no error gives
        /// the charging image and success tint; charging with a receiver error gives the normal
        /// image and failure tint.
        /// </summary>
        private IconViewModel EvaluateRightIconViewModel()
        {
            var hasError = RightConnectionIssue || (RightBatteryLevel == BatteryLevel.Empty && HiRight.BatteryChargingSupported) || RightReceiverDetectionErrorVisible;
            var shouldUseChargingImage = RightSideIsCharging;

            var image = shouldUseChargingImage && !hasError ? _rightHiChargingImage : _rightHiNormalImage;
            var color = hasError ? DeviceFailureTintColor : shouldUseChargingImage ? DeviceSuccessTintColor : TextFontColor;

            return new IconViewModel { IconName = image, NormalColor = color };
        }

        /// <summary>
        /// Mirror of the right-side evaluation, reading the left flags and HiLeft.
        /// </summary>
        private IconViewModel EvaluateLeftIconViewModel()
        {
            var hasError = LeftConnectionIssue || (LeftBatteryLevel == BatteryLevel.Empty && HiLeft.BatteryChargingSupported) || LeftReceiverDetectionErrorVisible;
            var shouldUseChargingImage = LeftSideIsCharging;

            var image = shouldUseChargingImage && !hasError ? _leftHiChargingImage : _leftHiNormalImage;
            var color = hasError ? DeviceFailureTintColor : shouldUseChargingImage ? DeviceSuccessTintColor : TextFontColor;

            return new IconViewModel { IconName = image, NormalColor = color };
        }

        /// <summary>
        /// A side shows the receiver error when the status names that side or Both and its error
        /// state is NotOk. The full pass that follows updates the icons and battery images that
        /// read these flags.
        /// </summary>
        private void EvaluateReceiverDetectionState()
        {
            var status = _receiverInEarManager.CurrentRieStatus;
            LeftReceiverDetectionErrorVisible = (status.HiSide == RieErrorSide.Left || status.HiSide == RieErrorSide.Both)
                                                && status.ErrorState == RieErrorState.NotOk;
            RightReceiverDetectionErrorVisible = (status.HiSide == RieErrorSide.Right || status.HiSide == RieErrorSide.Both)
                                                 && status.ErrorState == RieErrorState.NotOk;
            AnalyzeConnectivity();
        }

        /// <summary>
        /// Only Lost and Disconnected count as an issue; every other state, including InitialState,
        /// returns false.
        /// </summary>
        private Boolean CheckConnectivityForHi(IHearingInstrument hi)
        {
            var hasConnectionIssue = false;
            switch (hi.State)
            {
                case HearingInstrumentState.Lost:
                    hasConnectionIssue = true;
                    break;
                case HearingInstrumentState.Disconnected:
                    hasConnectionIssue = true;
                    break;
                default:
                    break;
            }
            return (hasConnectionIssue);
        }

        /// <summary>
        /// Depends on enum order: true only for levels ordered below Half, other than NotUsed and
        /// Empty. An Empty battery is left to the error and dialog paths, not to the low-battery
        /// image.
        /// </summary>
        public Boolean ShouldTintBatteriesDueToLevel(BatteryLevel level)
        {
            if (level >= BatteryLevel.Half || level == BatteryLevel.NotUsed || level == BatteryLevel.Empty)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Either program null gives false. Otherwise names must match through string Equals, which
        /// is case-sensitive and ordinal, and indexes must match too.
        /// </summary>
        public Boolean IsSameProgram(IProgram p1, IProgram p2)
        {
            Boolean isSame = false;
            if (p1 == null || p2 == null)
            {
                return isSame;
            }

            if (p1.Name.Equals(p2.Name) && p1.Index == p2.Index)
            {
                isSame = true;
            }
            return isSame;
        }

        #region Show dialog on tap

        /// <summary>
        /// The message covers both sides when both are in use with connection issues, else the
        /// left, else the right. The dialog opens only when one of these branches set a message
        /// with non-empty text.
        /// </summary>
        private void DoShowHiDialog()
        {
            var errorMessage = new StringsIds();

            if (this.HiLeft.IsInUse && LeftConnectionIssue && this.HiRight.IsInUse && RightConnectionIssue)
            {
                errorMessage = new StringsIds("ConnectivityInfoBothHILost");
            }
            else if (this.HiLeft.IsInUse && LeftConnectionIssue)
            {
                errorMessage = new StringsIds("ConnectivityInfoLeftHILost");
            }
            else if (this.HiRight.IsInUse && RightConnectionIssue)
            {
                errorMessage = new StringsIds("ConnectivityInfoRightHILost");
            }

            if (!string.IsNullOrEmpty(errorMessage.Text))
            {
                DialogViewModel.ShowDialog(new StringsIds("ConnectivityInfoTitle"), errorMessage, 130, DialogPlacement.Top, null, false,
                    null, true, null, GNOrientation.Horizontal,UITestIDs.DialogBoxHiConnectionIssue);
            }
        }

        /// <summary>
        /// Same precedence for streamer issues: both sides, then left, then right; nothing is shown
        /// without a streamer issue.
        /// </summary>
        private void DoShowDeviceDialog()
        {
            var errorMessage = new StringsIds();

            if (RightStreamerConnectionIssue && LeftStreamerConnectionIssue)
            {
                errorMessage = new StringsIds("ConnectivityInfoStreamerLost");
            }
            else if (LeftStreamerConnectionIssue)
            {
                errorMessage = new StringsIds("ConnectivityInfoLeftStreamerChannelLost");
            }
            else if (RightStreamerConnectionIssue)
            {
                errorMessage = new StringsIds("ConnectivityInfoRightStreamerChannelLost");
            }

            if (!string.IsNullOrEmpty(errorMessage.Text))
            {
                DialogViewModel.ShowDialog(new StringsIds("ConnectivityInfoTitle"), errorMessage, 296, DialogPlacement.Bottom, null, false,
                    null, true, null, GNOrientation.Horizontal, UITestIDs.DialogBoxHiConnectionIssue);
            }
        }

        /// <summary>
        /// Left is checked first, so when both sides drop to Empty in the same pass only the left
        /// instrument is returned; null means no dialog.
        /// </summary>
        private IHearingInstrument GetHearingInstrumentToShowBatteriesLevelDialogFor(BatteryLevel OldLeft, BatteryLevel OldRight)
        {
            IHearingInstrument hi = null;

            // Check if in left
            if (OldLeft > LeftBatteryLevel && LeftBatteryLevel == BatteryLevel.Empty && !LeftSideIsCharging)
            {
                hi = this.HiLeft;
            }
            // Check if in right
            else if (OldRight > RightBatteryLevel && RightBatteryLevel == BatteryLevel.Empty && !RightSideIsCharging)
            {
                hi = this.HiRight;
            }

            return hi;
        }

        /// <summary>
        /// Dispatches on the instrument's own BatteryChargingSupported, not the charging manager's
        /// global flag.
        /// </summary>
        private void ShowBatteriesLevelDialog(IHearingInstrument hi)
        {
            if (hi.BatteryChargingSupported)
            {
                this.DoShowRechargeableBatteryLowDialog(hi);
            }
            else
            {
                this.DoShowNonRechargeableBatteryLowDialog(hi);
            }
        }

        /// <summary>
        /// An Empty battery that is not charging gives the low-battery dialog, and a Full battery
        /// that is charging gives the status dialog. Any other level or charging combination opens
        /// nothing.
        /// </summary>
        private void DoShowRechargeableBatteryLowDialog(IHearingInstrument hi)
        {
            if (((hi.Side == HearingInstrumentSide.Left && LeftBatteryLevel == BatteryLevel.Empty && !LeftSideIsCharging)
                 || (hi.Side == HearingInstrumentSide.Right && RightBatteryLevel == BatteryLevel.Empty && !RightSideIsCharging)))
            {
                DialogViewModel.ShowDialog(new StringsIds("HomeBatteryLowTitle"),
                    new StringsIds(hi.Side == HearingInstrumentSide.Left ? "HomeBatteryLowTextLeft" : "HomeBatteryLowTextRight"),
                    130, DialogPlacement.NotSet, null, false, null, true, null, GNOrientation.Horizontal, UITestIDs.DialogBoxHiBatteriesLow);
            }
            else if ((hi.Side == HearingInstrumentSide.Left && LeftBatteryLevel == BatteryLevel.Full && LeftSideIsCharging)
                     || (hi.Side == HearingInstrumentSide.Right && RightBatteryLevel == BatteryLevel.Full && RightSideIsCharging))
            {
                DialogViewModel.ShowDialog(new StringsIds("HomeBatteryStatusTextSingle"),
                    new StringsIds("HomeBatteryStatusTitle"),
                    130, DialogPlacement.NotSet, null, false, null, true, null, GNOrientation.Horizontal, UITestIDs.DialogBoxHiBatteriesLow);
            }
        }

        /// <summary>
        /// Opens a message only when the side's level is in the low range used for tinting, and
        /// offers the Learn More button built in the constructor.
        /// </summary>
        private void DoShowNonRechargeableBatteryLowDialog(IHearingInstrument hi)
        {
            var HiBatteryMessage = new StringsIds();

            if (hi.Side == HearingInstrumentSide.Left && ShouldTintBatteriesDueToLevel(LeftBatteryLevel))
            {
                HiBatteryMessage = new StringsIds("ConnectivityBatteryStatusInfoMessageLeft");
            }

            if (hi.Side == HearingInstrumentSide.Right && ShouldTintBatteriesDueToLevel(RightBatteryLevel))
            {
                HiBatteryMessage = new StringsIds("ConnectivityBatteryStatusInfoMessageRight");
            }

            if (!string.IsNullOrEmpty(HiBatteryMessage.Text))
            {
                DialogViewModel.ShowDialog(new StringsIds("ConnectivityBatteryStatusInfoTitle"), HiBatteryMessage,
                                           new[] { this.BatteryDialogLearnMoreButton },
                    130, DialogPlacement.Top, null, false, null, true, GNOrientation.Horizontal,UITestIDs.DialogBoxHiBatteriesLow);
            }
        }

        /// <summary>
        /// The notification is created only after the permission manager reports that notifications
        /// are allowed.
        /// </summary>
        private async Task DoShowBatteryLowNotification()
        {
            var manager = MvvmCross.Platform.Mvx.GetSingleton<Managers.NotificationPermission.INotificationPermissionManager>();

            if (await manager.CheckNotificationSettingsStatus())
            {
                CreateBatteryLowMelodyPlayedNotification(hearingSystem.GetHearingSystemConfiguration());
            }
        }

        /// <summary>
        /// Chooses the body text and whether to notify from the configuration and levels, and
        /// notifies only for rechargeable instruments. Example: binaural, left Empty, right Half,
        /// left rechargeable gives the left body and a notification. Unconfigured systems never
        /// notify, because showNotification stays false.
        /// </summary>
        private void CreateBatteryLowMelodyPlayedNotification(HearingSystemConfiguration configuration)
        {
            String bodyText = Strings.WatchSystemBatteryLowNotificationBody;
            bool showNotification = false;

            switch (configuration)
            {
                case HearingSystemConfiguration.LeftOnly:
                    bodyText = Strings.WatchSystemBatteryLowNotificationBodyLeft;
                    showNotification = HiLeft.BatteryChargingSupported;
                    break;

                case HearingSystemConfiguration.RightOnly:
                    bodyText = Strings.WatchSystemBatteryLowNotificationBodyRight;
                    showNotification = HiRight.BatteryChargingSupported;
                    break;
                case HearingSystemConfiguration.Binaural:
                    if (LeftBatteryLevel == BatteryLevel.Empty && RightBatteryLevel == BatteryLevel.Empty)
                    {
                        bodyText = Strings.WatchSystemBatteryLowNotificationBody;
                        showNotification = HiLeft.BatteryChargingSupported || HiRight.BatteryChargingSupported;
                        if(HiLeft.BatteryChargingSupported && !HiRight.BatteryChargingSupported)
                        {
                            bodyText = Strings.WatchSystemBatteryLowNotificationBodyLeft;
                        }
                        else if (!HiLeft.BatteryChargingSupported && HiRight.BatteryChargingSupported)
                        {
                            bodyText = Strings.WatchSystemBatteryLowNotificationBodyRight;
                        }
                    }
                    else if (LeftBatteryLevel == BatteryLevel.Empty && RightBatteryLevel > BatteryLevel.Empty)
                    {
                        bodyText = Strings.WatchSystemBatteryLowNotificationBodyLeft;
                        showNotification = HiLeft.BatteryChargingSupported;
                    }
                    else if (LeftBatteryLevel != BatteryLevel.Empty && RightBatteryLevel == BatteryLevel.Empty)
                    {
                        bodyText = Strings.WatchSystemBatteryLowNotificationBodyRight;
                        showNotification = HiRight.BatteryChargingSupported;
                    }
                    break;
            }

            if (showNotification)
            {
                var notificationManager = MvvmCross.Platform.Mvx.GetSingleton<Managers.NotificationPermission.INotificationCreationManager>();

                notificationManager.CreateSimpleNotification(Strings.WatchSystemBatteryLowNotificationTitle, bodyText, BatteryLowMelodyPlayedIdentifer);
            }
        }

        /// <summary>
        /// Always shows the left-side receiver dialog; the right-side method does the same for the
        /// right.
        /// </summary>
        private async Task DoShowLeftRieDialogDialog(IHearingInstrument hi)
        {
            await this._rieErrorHandler.ShowRieErrorDialog(RieErrorSide.Left);
        }

        private async Task DoShowRightRieDialogDialog(IHearingInstrument hi)
        {
            await this._rieErrorHandler.ShowRieErrorDialog(RieErrorSide.Right);
        }

        /// <summary>
        /// Creates a fresh help state entry keyed by a new Guid and attaches the Bluetooth help
        /// group to it before navigating, since ShowViewModel passes only the entry's Id.
        /// </summary>
        private void ShowMeHowDialog()
        {
            var viewModelState = MvvmCross.Platform.Mvx.GetSingleton<HelpViewModelStateManager>();
            var helpInitArguments = viewModelState.StartNew(Guid.NewGuid());
            var helpGroup = new HelpGroupsViewModel
            {
                Header = new LabelViewModel
                {
                    Text = new StringsIds("BluetoothShowHowToEnableButtonText"),
                    FontStyle = HeaderFonstyle
                },
                HelpIconImage = new IconViewModel
                {
                    IconName = "icon_main_default_s",
                    NormalColor = SharedThemeManager.LightTheme.Element
                },
                HelpItems = new System.Collections.ObjectModel.ObservableCollection<HelpItemViewModel> {
                    new HelpItemViewModel
                    {
                        Body = new LabelViewModel
                        {
                            Text = new StringsIds("HelpBluetoothTurnOnText"),
                            FontStyle = BodyFonstyle
                        },
                        Title = new LabelViewModel
                        {
                            Text = new StringsIds("HelpBluetoothTurnOnTitle"),
                            FontStyle = TitleFonstyle
                        },
                        HelpVideo = "help_enable_bluetooth",
                    }
                }
            };
            helpGroup.FooterViewModel = helpGroup.CreateFooter(false);
            helpInitArguments.HelpGroup = helpGroup;
            this.ShowViewModel<HelpViewPagerViewModel>(new { id = helpInitArguments.Id });
        }

        private void BatteryAlertHandleCancel()
        {
        }

        private void BatteryAlerthandleLearnMore()
        {

        }

        #endregion

        #region Home state and streamers

        /// <summary>
        /// Charging status changes switch the main view to index 1 and hide the home program
        /// overview; nothing happens until a MainViewModel with a Home is present.
        /// </summary>
        private void UpdateChargingStatus(object sender, EventArgs e)
        {
            if(this.MainViewModel?.Home == null)
            {
                return;
            }

            this.MainViewModel.Home.ProgramOverviewVisible = false;
            this.MainViewModel.SelectedIndex = 1;
        }

        /// <summary>
        /// A non-Enabled charging state wins outright. Otherwise a mono system is disabled by its
        /// side's streamer or connection issue, and a binaural system only when both sides share
        /// the same kind of issue. Example: binaural with only the left Lost stays Enabled.
        /// </summary>
        public HomeDisableStateEnum SetHomeDisableState()
        {
            var disableState = ChargingManager.GetChargingHomeDisableState();

            if (disableState != HomeDisableStateEnum.Enabled)
            {
                return disableState;
            }

            switch (hearingSystem.GetHearingSystemConfiguration())
            {
                case HearingSystemConfiguration.LeftOnly:
                    if (LeftStreamerConnectionIssue || LeftConnectionIssue)
                    {
                        return HomeDisableStateEnum.DisabledIssue;
                    }
                    break;
                case HearingSystemConfiguration.RightOnly:
                    if (RightStreamerConnectionIssue || RightConnectionIssue)
                    {
                        return HomeDisableStateEnum.DisabledIssue;
                    }
                    break;
                case HearingSystemConfiguration.Binaural:
                    if ((LeftStreamerConnectionIssue && RightStreamerConnectionIssue) || (LeftConnectionIssue && RightConnectionIssue))
                    {
                        return HomeDisableStateEnum.DisabledIssue;
                    }
                    break;
                case HearingSystemConfiguration.Unconfigured:
                default:
                    break;
            }

            return HomeDisableStateEnum.Enabled;
        }

        /// <summary>
        /// A side in the SpecialBtb case shows the Btb program name; otherwise the selected
        /// program's name is used.
        /// </summary>
        public String GetStreamerLabel(IHearingInstrument hi)
        {
            if (hi.Side == HearingInstrumentSide.Left && DookuSpecialBtbCaseLeft)
            {
                return Strings.ProgramNameBtb;
            }
            else
                if (hi.Side == HearingInstrumentSide.Right && DookuSpecialBtbCaseRight)
            {
                return Strings.ProgramNameBtb;
            }
            else
            {
                return hi.GetSelectedProgram().Name;
            }
        }

        /// <summary>
        /// Checked in order: a Dooku-or-later mix-in side in MasterDataSync, slot Program10, slot
        /// Program9, Dai category, Super400 category, then the spouse-mic environment id. The first
        /// match wins, and the generic streamer icon is the fallback.
        /// </summary>
        public String GetStreamerImage(IHearingInstrument hi, IProgram program)
        {
            if (hi.Info.ProductInfo.Platform >= ProductInformationPlatform.Dooku && hi.MixInSupported && 
                hi.MixInState == HIMixInState.MasterDataSync)
            {
                return BTBImage;
            }

            if (hi.SelectedProgramIndex == ProgramIndex.Program10)
            {
                return BTBImage;
            }

            if (hi.SelectedProgramIndex == ProgramIndex.Program9)
            {
                return PhoneIconImage;
            }

            if (program.Category == ProgramCategory.Dai)
            {
                return DAIImage;
            }
            if (program.Category == ProgramCategory.Super400)
            {
                return CoilImage;
            }
            if (program.UnifiedEnvironmentId == HearingGlobals.SpouseMicUnifiedEnvironmentId)
            {
                return MiniMicImage;
            }
            return StreamerImage;
        }

        #endregion

        #region Bonding

        private void CheckBluetoothBonded()
        {
            // Skips the alert while a bond dialog is already open or when the use case says none
            // is due.
            if (bondDialogShown || !ShowBondUseCase.DoShowAlert())
            {
                return;
            }

            // Both buttons clear bondDialogShown, so a later check can show the alert again.
            var ignoreButton = DialogViewModelInitArguments.CreateDefaultButton(new StringsIds("ErrorGettingConnectedIgnoreButtonText"), new MvxCommand(() => {
                    bondDialogShown = false;
                }));

            var settingsButton = DialogViewModelInitArguments.CreateDefaultButton(new StringsIds("ErrorGettingGoToSettingsButtonText"), new MvxCommand(() => {
                bondDialogShown = false;
                // Raises a change to true and then resets the backing field without a
                // notification, so the next assignment of true is again a change and notifies
                // again.
                ShowBluetoothSettings = true;
                _showBluetoothSettings = false;
            }));

            var title = new StringsIds();
            var shortErrorMsg = new StringsIds();

            // The binaural wording is chosen from the model's LiveHearingSystem rather than the
            // cached hearingSystem.
            if (IsHearingSystemBinaural())
            {
                title = new StringsIds("ErrorGettingConnectedBluetoothAlreadyConnectedTitle");
                shortErrorMsg = new StringsIds("ErrorGettingConnectedBluetoothAlreadyConnectedBody");
                }
            else
            {
                title = new StringsIds("ErrorGettingConnectedBluetoothAlreadyConnectedTitleSingle");
                shortErrorMsg = new StringsIds("ErrorGettingConnectedBluetoothAlreadyConnectedBodySingle");
            }

            // Set before ShowDialog so a check triggered while the dialog is opening sees it as
            // already shown.
            bondDialogShown = true;

            DialogViewModel.ShowDialog(title, shortErrorMsg, new[] { ignoreButton, settingsButton },UITestIDs.DialogBoxHiAlreadyConnected);
        }

        private Boolean IsHearingSystemBinaural()
        {
            return hearingModel.LiveHearingSystem.GetHearingSystemConfiguration() ==
                   HearingSystemConfiguration.Binaural;
        }
        public bool ShowBluetoothSettings {
            get { return this._showBluetoothSettings; }
            set { this.SetProperty(ref this._showBluetoothSettings, value); }
        }

        private bool _showBluetoothSettings;


        #endregion

        /// <summary>
        /// Fixed UI test identifiers exposed for binding to the connectivity images and views.
        /// </summary>
        public string LeftHearingInstrumentImageId
        {
            get { return UITestIDs.StatusTab_Connectivity_LeftHearingInstrumentImageId; }
        }

        public string RightHearingInsturmentImageId
        {
            get { return UITestIDs.StatusTab_Connectivity_RightHearingInstrumentImageId; }
        }

        public string LeftConnectionImageId
        {
            get { return UITestIDs.StatusTab_Connectivity_LeftConnectionImageId; }
        }

        public string RightConnectionImageId
        {
            get { return UITestIDs.StatusTab_Connectivity_RightConnectionImageId; }
        }

        public string LeftHearingInstrumentChargingViewId
        {
            get { return UITestIDs.StatusTab_Connectivity_LeftHearingInstrumentChargingView; }
        }

        public string RightHearingInstrumentChargingViewId
        {
            get { return UITestIDs.StatusTab_Connectivity_RightHearingInstrumentChargingView; }
        }

        public string CenterStreamerImageId
        {
            get { return UITestIDs.StatusTab_Connectivity_CenterStreamerImageId; }
        }

        public string LeftStreamerConnectionImageId
        {
            get { return UITestIDs.StatusTab_Connectivity_LeftStreamerConnectionImageId; }
        }

        public string RightStreamerConnectionImageId
        {
            get { return UITestIDs.StatusTab_Connectivity_RightStreamerConnectionImageId; }
        }

        #region Dispose

        /// <summary>
        /// Suppresses finalization first, so the finalizer's Dispose(false) will not run after this
        /// explicit disposal.
        /// </summary>
        public void Dispose()
        {
            GC.SuppressFinalize(this);
            Dispose(true);
        }

        /// <summary>
        /// Only an explicit dispose removes the BLE, charging, receiver-in-ear and instrument
        /// property handlers; the finalizer path just marks the object disposed.
        /// </summary>
        protected void Dispose(bool disposing)
        {
            if (this.isDisposed)
            {
                return;
            }

            if (disposing)
            {
                this.BleManager.OnStateChanged -= OnBLEStateChanged;
                this.ChargingManager.UpdateChargingStatusChanged -= UpdateChargingStatus;
                this._receiverInEarManager.RieStatusChanged -= this._rieStatusChangedHandler;
                DetachFromHearingSystem(hearingSystem);
            }

            this.isDisposed = true;
        }

        ~ConnectivityViewModel()
        {
            Dispose(false);
        }

        #endregion
    }
}
