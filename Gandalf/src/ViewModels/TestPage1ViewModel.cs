/*
 * Drives a two-sided test page that shows and edits the simulated state of the current hearing
 * system's left and right instruments. The constructor builds one command per switch and side,
 * attaches to the hearing system from the model singleton, seeds the receiver state, and fills the
 * setting sections the view binds to. Each command pushes a change into a HearingInstrument, and
 * the instrument's PropertyChanged events come back through HearingInstrumentPropertyChanged,
 * which rewrites every setting item and raises all properties. RSSI events reach the page only
 * between BecomeActive and BecomeInactive. When the model swaps hearing systems, handlers move
 * from the old instruments to the new ones.
 */
using Common;
using Gandalf.Classes;
using Model;
using Gandalf.ReceiverInEar;
using Gandalf.ViewModels.TestPage;
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace Gandalf.ViewModels
{
    public class TestPage1ViewModel : MvxViewModel
    {
        #region Private Members

        /// <summary>
        /// Model singleton. It supplies DemoMode, the Android flag and the current hearing system,
        /// and it raises CurrentHearingSystemChanged.
        /// </summary>
        private IHearingModel _hearingModel;
        /// <summary>
        /// The attached system. The setters below cast its instruments to the concrete
        /// HearingInstrument to reach state-setting methods the interface does not expose.
        /// </summary>
        private IHearingSystem hearingSystem;
        /// <summary>
        /// Source of the receiver-in-ear status read by RieErrorDetectedLeft/Right and
        /// SetRieInitialState.
        /// </summary>
        private IReceiverInEarManager _rieManager;

        /// <summary>
        /// Cached HILeft/HIRight of hearingSystem. AttachToHearingSystem replaces them, so
        /// StopSubscriptions must run before an attach to unhook the right objects.
        /// </summary>
        private IHearingInstrument hiLeft;
        private IHearingInstrument hiRight;

        /// <summary>
        /// Last RSSI payload received per side, stored by OnRSSIUpdate and read by
        /// GetRSSICurrentValuedB only while RSSI is reported as available.
        /// </summary>
        private RSSIInfo rssiInfoLeft;
        private RSSIInfo rssiInfoRight;

        #endregion

        #region Public Observable Properties

        /// <summary>
        /// Battery levels offered by both spinners, the strings "1" to "10", filled once in
        /// SetupLists.
        /// </summary>
        public ObservableCollection<string> TestBatteryLevels { get; private set; } = new ObservableCollection<string>();
        /// <summary>
        /// Six named sections, each wrapping one of the item collections below by reference. Item
        /// changes made in ReCreateHISettingLists therefore show through the sections.
        /// </summary>
        public ObservableCollection<HISettingSectionViewModel> HISettingSections { get; set; } = new ObservableCollection<HISettingSectionViewModel>();
        public ObservableCollection<HISettingItemViewModel> HISettings { get; set; } = new ObservableCollection<HISettingItemViewModel>();
        public ObservableCollection<HISettingItemViewModel> HIBatterySettings { get; set; } = new ObservableCollection<HISettingItemViewModel>();
        public ObservableCollection<HISettingItemViewModel> HIDeviceSettings { get; set; } = new ObservableCollection<HISettingItemViewModel>();
        public ObservableCollection<HISettingItemViewModel> HIMixInSettings { get; set; } = new ObservableCollection<HISettingItemViewModel>();
        public ObservableCollection<HISettingItemViewModel> HIAccessorySettings { get; set; } = new ObservableCollection<HISettingItemViewModel>();
        public ObservableCollection<HISettingItemViewModel> HIRieSettings { get; set; } = new ObservableCollection<HISettingItemViewModel>();

        #endregion

        #region Public Properties

        /// <summary>
        /// Most enabled flags below are gated on this, so outside demo mode the page mainly reports
        /// state and its switches stay disabled.
        /// </summary>
        public bool DemoMode { get { return _hearingModel.DemoMode; } }

        /// <summary>
        /// Each pair compares the single State value, so for one side at most one of NotUsed,
        /// Paired, Connecting and Connected is true.
        /// </summary>
        public bool HIStateNotUsedLeft { get { return hiLeft.State == HearingInstrumentState.NotUsed; } }
        public bool HIStateNotUsedRight { get { return hiRight.State == HearingInstrumentState.NotUsed; } }

        public bool HIStatePairedLeft { get { return hiLeft.State == HearingInstrumentState.Paired; } }
        public bool HIStatePairedRight { get { return hiRight.State == HearingInstrumentState.Paired; } }

        public bool HIStateConnectingLeft { get { return hiLeft.State == HearingInstrumentState.Connecting; } }
        public bool HIStateConnectingRight { get { return hiRight.State == HearingInstrumentState.Connecting; } }

        public bool HIStateConnectedLeft { get { return hiLeft.State == HearingInstrumentState.Connected; } }
        public bool HIStateConnectedRight { get { return hiRight.State == HearingInstrumentState.Connected; } }

        /// <summary>
        /// Gates the battery-low switches: the side must be connected and the app must be in demo
        /// mode.
        /// </summary>
        public bool DemoModeHIConnectedLeft { get { return DemoMode && HIStateConnectedLeft; } }
        public bool DemoModeHIConnectedRight { get { return DemoMode && HIStateConnectedRight; } }

        /// <summary>
        /// Compares against the literal 10, while ToggleBatteryStatus switches against
        /// HearingGlobals.MaxBatteryLevel.
        /// </summary>
        public bool BatteryLevelMaxLeft { get { return hiLeft.BatteryLevel == 10; } }
        public bool BatteryLevelMaxRight { get { return hiRight.BatteryLevel == 10; } }

        public bool IsRechargeableLeft { get { return hiLeft.BatteryChargingSupported; } }
        public bool IsRechargeableRight { get { return hiRight.BatteryChargingSupported; } }

        public int BatteryLevelLeft { get { return hiLeft.BatteryLevel; } }
        public int BatteryLevelRight { get { return hiRight.BatteryLevel; } }

        public bool IsChargingLeft { get { return hiLeft.BatteryChargerState == HIBatteryChargerState.Charging; } }
        public bool IsChargingRight { get { return hiRight.BatteryChargerState == HIBatteryChargerState.Charging; } }

        /// <summary>
        /// The charging switch and the battery-level spinner are enabled only for a rechargeable
        /// instrument in demo mode.
        /// </summary>
        public bool IsChargingLeftEnabled { get { return DemoMode && hiLeft.BatteryChargingSupported; } }
        public bool IsChargingRightEnabled { get { return DemoMode && hiRight.BatteryChargingSupported; } }

        /// <summary>
        /// The opposite gate from the demo switches: a live reading exists only outside demo mode
        /// and while the side is connecting or connected.
        /// </summary>
        public  bool RSSIAvailableLeft { get { return !DemoMode && (HIStateConnectingLeft || HIStateConnectedLeft); } }
        public  bool RSSIAvailableRight { get { return !DemoMode && (HIStateConnectingRight || HIStateConnectedRight); } }

        /// <summary>
        /// Strings, so the view can show "N/A" when RSSIAvailable is false.
        /// </summary>
        public string RSSICurrentValuedBLeft { get { return GetRSSICurrentValuedB(HearingInstrumentSide.Left); } }
        public string RSSICurrentValuedBRight { get { return GetRSSICurrentValuedB(HearingInstrumentSide.Right); } }

        /// <summary>
        /// Has-device may be toggled only on a demo-connected side whose selected program is P1, P2
        /// or P4. These are exactly the programs that ToggleHasDevice knows how to switch.
        /// </summary>
        public bool HasDeviceAdjustmentAllowedLeft { get { return DemoModeHIConnectedLeft && IsProgramWithConfigurableDevice(hiLeft.SelectedProgramIndex); } }
        public bool HasDeviceAdjustmentAllowedRight { get { return DemoModeHIConnectedRight && IsProgramWithConfigurableDevice(hiRight.SelectedProgramIndex); } }

        public bool HasDeviceLeft { get { return hiLeft.HasDevice; } }
        public bool HasDeviceRight { get { return hiRight.HasDevice; } }

        /// <summary>
        /// Both sides call GetSelectedProgram only once demo mode and connection hold, because
        /// &amp;&amp; stops evaluating at the first false. Only the category Streamer enables the
        /// device-connected switch.
        /// </summary>
        public bool DemoModeHIConnectedHasStreamerDeviceLeft { get { return DemoModeHIConnectedLeft && hiLeft.GetSelectedProgram().Category == ProgramCategory.Streamer; }  }
        public bool DemoModeHIConnectedHasStreamerDeviceRight { get { return DemoModeHIConnectedRight && hiRight.GetSelectedProgram().Category == ProgramCategory.Streamer; } }

        public bool IsDeviceConnectedLeft { get { return hiLeft.IsDeviceConnected; } }
        public bool IsDeviceConnectedRight { get { return hiRight.IsDeviceConnected; } }

        public bool IsiPhoneMixInLeft { get { return hiLeft.MixInState == HIMixInState.IPhone;  } }
        public bool IsiPhoneMixInRight { get { return hiRight.MixInState == HIMixInState.IPhone; } }

        /// <summary>
        /// Always false on Android, whatever the instrument supports. Elsewhere it needs demo mode
        /// and mix-in support.
        /// </summary>
        public bool IsiPhoneMixInLeftEnabled { get { return _hearingModel.RunningOnDroid ? false : DemoMode && hiLeft.MixInSupported; } }
        public bool IsiPhoneMixInRightEnabled { get { return _hearingModel.RunningOnDroid ? false : DemoMode && hiRight.MixInSupported; } }

        /// <summary>
        /// The setter converts with Convert.ToByte. "7" sets level 7, a non-numeric string throws
        /// FormatException, and "300" throws OverflowException. The getter always reflects the
        /// instrument, not the last string set.
        /// </summary>
        public string SelectedRightBatteryLevel
        {
            get { return hiRight.BatteryLevel.ToString(); }
            set { SetBatteryStatus(HearingInstrumentSide.Right, Convert.ToByte(value)); RaisePropertyChanged(() => SelectedRightBatteryLevel); }
        }

        public string SelectedLeftBatteryLevel
        {
            get { return hiLeft.BatteryLevel.ToString(); }
            set { SetBatteryStatus(HearingInstrumentSide.Left, Convert.ToByte(value)); RaisePropertyChanged(() => SelectedLeftBatteryLevel); }
        }

        /// <summary>
        /// BTB and iPhone share one MixInState, so at most one of IsBTBMixIn and IsiPhoneMixIn is
        /// true for a side.
        /// </summary>
        public bool IsBTBMixInLeft { get { return hiLeft.MixInState == HIMixInState.Btb; } }
        public bool IsBTBMixInRight { get { return hiRight.MixInState == HIMixInState.Btb; } }

        /// <summary>
        /// Unlike the iPhone variant, this has no Android exclusion.
        /// </summary>
        public bool IsBTBMixInLeftEnabled { get { return DemoMode && hiLeft.MixInSupported; } }
        public bool IsBTBMixInRightEnabled { get { return DemoMode && hiRight.MixInSupported; } }

        public bool IsRemoteControlPairedLeft { get { return hiLeft.IsRemoteControlPaired; } }
        public bool IsRemoteControlPairedRight { get { return hiRight.IsRemoteControlPaired; } }

        public bool IsBTBPairedLeft { get { return hiLeft.IsBTBPaired; } }
        public bool IsBTBPairedRight { get { return hiRight.IsBTBPaired; } }

        /// <summary>
        /// Reports an error for a side when the manager's status names that side or Both and its
        /// state is NotOk. An Unknown or Ok state reports no error on either side.
        /// </summary>
        public bool RieErrorDetectedLeft { get { return (_rieManager.CurrentRieStatus.HiSide == RieErrorSide.Both || _rieManager.CurrentRieStatus.HiSide == RieErrorSide.Left) && (_rieManager.CurrentRieStatus.ErrorState == RieErrorState.NotOk); } }
        public bool RieErrorDetectedRight { get { return (_rieManager.CurrentRieStatus.HiSide == RieErrorSide.Both || _rieManager.CurrentRieStatus.HiSide == RieErrorSide.Right) && (_rieManager.CurrentRieStatus.ErrorState == RieErrorState.NotOk); } }

        #endregion

        #region Commands

        /// <summary>
        /// One command per switch and side. Each is assigned to a setting item in
        /// ReCreateHISettingLists, so all of them must exist before that runs.
        /// </summary>
        public MvxCommand OnNotUsedHISwitchLeftToggleCommand { get; private set; }
        public MvxCommand OnNotUsedHISwitchRightToggleCommand { get; private set; }

        public MvxCommand OnPairedHISwitchLeftToggleCommand { get; private set; }
        public MvxCommand OnPairedHISwitchRightToggleCommand { get; private set; }

        public MvxCommand OnConnectingHISwitchLeftToggleCommand { get; private set; }
        public MvxCommand OnConnectingHISwitchRightToggleCommand { get; private set; }

        public MvxCommand OnConnectedHISwitchLeftToggleCommand { get; private set; }
        public MvxCommand OnConnectedHISwitchRightToggleCommand { get; private set; }

        public MvxCommand OnBatterySwitchLeftToggleCommand { get; private set; }
        public MvxCommand OnBatterySwitchRightToggleCommand { get; private set; }

        /// <summary>
        /// Spinner commands receive the selected level as a string, such as "4", and route it
        /// through the Selected*BatteryLevel setters.
        /// </summary>
        public MvxCommand<string> OnBatteryLevelSelectLeftCommand { get; private set; }
        public MvxCommand<string> OnBatteryLevelSelectRightCommand { get; private set; }

        public MvxCommand OnSetBatterySwitchLeftToggleCommand { get; private set; }
        public MvxCommand OnSetBatterySwitchRightToggleCommand { get; private set; }

        public MvxCommand OnChargingLeftToggleCommand { get; private set; }
        public MvxCommand OnChargingRightToggleCommand { get; private set; }

        public MvxCommand OnHasDeviceSwitchLeftToggleCommand { get; private set; }
        public MvxCommand OnHasDeviceSwitchRightToggleCommand { get; private set; }

        public MvxCommand OnIsDeviceConnectedSwitchLeftToggleCommand { get; private set; }
        public MvxCommand OnIsDeviceConnectedSwitchRightToggleCommand { get; private set; }

        public MvxCommand OniPhoneMixInLeftToggleCommand { get; private set; }
        public MvxCommand OniPhoneMixInRightToggleCommand { get; private set; }

        public MvxCommand OnBTBMixInLeftToggleCommand { get; private set; }
        public MvxCommand OnBTBMixInRightToggleCommand { get; private set; }

        public MvxCommand OnIsRemoteControlPairedSwitchLeftToggleCommand { get; private set; }
        public MvxCommand OnIsRemoteControlPairedSwitchRightToggleCommand { get; private set; }

        public MvxCommand OnIsBTBPairedSwitchLeftToggleCommand { get; private set; }
        public MvxCommand OnIsBTBPairedSwitchRightToggleCommand { get; private set; }

        public MvxCommand OnIsRechargeableLeftSwitchToggleCommand { get; private set; }
        public MvxCommand OnIsRechargeableRightSwitchToggleCommand { get; private set; }

        public MvxCommand OnRieErrorDetectedLeftSwitchToggleCommand { get; private set; }
        public MvxCommand OnRieErrorDetectedRightSwitchToggleCommand { get; private set; }

        #endregion

        #region Constructor

        public TestPage1ViewModel()
        {
            // The four state commands each set one fixed state. Pressing the already-active state
            // only refreshes bindings; see SetHearingInstrumentState.
            OnNotUsedHISwitchLeftToggleCommand = new MvxCommand(() => { SetHearingInstrumentState(HearingInstrumentSide.Left, HearingInstrumentState.NotUsed); });
            OnNotUsedHISwitchRightToggleCommand = new MvxCommand(() => { SetHearingInstrumentState(HearingInstrumentSide.Right, HearingInstrumentState.NotUsed); });

            OnPairedHISwitchLeftToggleCommand = new MvxCommand(() => { SetHearingInstrumentState(HearingInstrumentSide.Left, HearingInstrumentState.Paired); });
            OnPairedHISwitchRightToggleCommand = new MvxCommand(() => { SetHearingInstrumentState(HearingInstrumentSide.Right, HearingInstrumentState.Paired); });

            // State goes first, then a connecting progress of 0.5 is pushed to the same
            // instrument.
            OnConnectingHISwitchLeftToggleCommand = new MvxCommand(() => { SetHearingInstrumentState(HearingInstrumentSide.Left, HearingInstrumentState.Connecting); SetHearingInstrumentConnectingProgress(HearingInstrumentSide.Left, 0.5); });
            OnConnectingHISwitchRightToggleCommand = new MvxCommand(() => { SetHearingInstrumentState(HearingInstrumentSide.Right, HearingInstrumentState.Connecting); SetHearingInstrumentConnectingProgress(HearingInstrumentSide.Right, 0.5); });

            OnConnectedHISwitchLeftToggleCommand = new MvxCommand(() => { SetHearingInstrumentState(HearingInstrumentSide.Left, HearingInstrumentState.Connected); });
            OnConnectedHISwitchRightToggleCommand = new MvxCommand(() => { SetHearingInstrumentState(HearingInstrumentSide.Right, HearingInstrumentState.Connected); });

            OnBatterySwitchLeftToggleCommand = new MvxCommand(() => { ToggleBatteryStatus(HearingInstrumentSide.Left); });
            OnBatterySwitchRightToggleCommand = new MvxCommand(() => { ToggleBatteryStatus(HearingInstrumentSide.Right); });

            OnBatteryLevelSelectLeftCommand = new MvxCommand<string>((i) => { SelectedBatteryLevel(HearingInstrumentSide.Left, i); });
            OnBatteryLevelSelectRightCommand = new MvxCommand<string>((i) => { SelectedBatteryLevel(HearingInstrumentSide.Right, i); });

            OnChargingLeftToggleCommand = new MvxCommand(() => { ToggleChargingState(HearingInstrumentSide.Left); });
            OnChargingRightToggleCommand = new MvxCommand(() => { ToggleChargingState(HearingInstrumentSide.Right); });

            OnHasDeviceSwitchLeftToggleCommand = new MvxCommand(() => { ToggleHasDevice(HearingInstrumentSide.Left); });
            OnHasDeviceSwitchRightToggleCommand = new MvxCommand(() => { ToggleHasDevice(HearingInstrumentSide.Right); });
            
            OnIsDeviceConnectedSwitchLeftToggleCommand = new MvxCommand(() => { ToggleIsDeviceConnected(HearingInstrumentSide.Left); });
            OnIsDeviceConnectedSwitchRightToggleCommand = new MvxCommand(() => { ToggleIsDeviceConnected(HearingInstrumentSide.Right); });

            OniPhoneMixInLeftToggleCommand = new MvxCommand(() => { ToggleiPhoneMixInState(HearingInstrumentSide.Left); });
            OniPhoneMixInRightToggleCommand = new MvxCommand(() => { ToggleiPhoneMixInState(HearingInstrumentSide.Right); });

            OnBTBMixInLeftToggleCommand = new MvxCommand(() => { ToggleBTBMixInState(HearingInstrumentSide.Left); });
            OnBTBMixInRightToggleCommand = new MvxCommand(() => { ToggleBTBMixInState(HearingInstrumentSide.Right); });

            OnIsRemoteControlPairedSwitchLeftToggleCommand = new MvxCommand(() => { ToggleIsRemoteControlPaired(HearingInstrumentSide.Left); });
            OnIsRemoteControlPairedSwitchRightToggleCommand = new MvxCommand(() => { ToggleIsRemoteControlPaired(HearingInstrumentSide.Right); });
            
            OnIsBTBPairedSwitchLeftToggleCommand = new MvxCommand(() => { ToggleIsBTBPaired(HearingInstrumentSide.Left); });
            OnIsBTBPairedSwitchRightToggleCommand = new MvxCommand(() => { ToggleIsBTBPaired(HearingInstrumentSide.Right); });

            OnIsRechargeableLeftSwitchToggleCommand = new MvxCommand(() => { ToggleRechargeable(HearingInstrumentSide.Left); });
            OnIsRechargeableRightSwitchToggleCommand = new MvxCommand(() => { ToggleRechargeable(HearingInstrumentSide.Right); });

            OnRieErrorDetectedLeftSwitchToggleCommand = new MvxCommand(() => { ToggleRieErrorDetected(HearingInstrumentSide.Left); });
            OnRieErrorDetectedRightSwitchToggleCommand = new MvxCommand(() => { ToggleRieErrorDetected(HearingInstrumentSide.Right); });


            // Order matters. The model and its system must be attached before SetRieInitialState,
            // which dereferences hearingSystem. SetupLists must create the items before
            // ReCreateHISettingLists indexes into them.
            _hearingModel = Mvx.GetSingleton<IHearingModel>();
            _hearingModel.CurrentHearingSystemChanged += OnCurrentHearingSystemChanged;
            // RSSI handlers are not attached here; they wait for BecomeActive.
            AttachToHearingSystem(_hearingModel.CurrentHearingSystem);

            _rieManager = Mvx.GetSingleton<IReceiverInEarManager>();
            // Field initializers, including the receiver byte arrays, have already run before this
            // constructor body, so they are usable here.
            SetRieInitialState();

            SetupLists();
            ReCreateHISettingLists();
        }

        #endregion

        #region Lifecyle methods
        /// <summary>
        /// Called by the hosting view when the page is shown. It starts the per-instrument RSSI
        /// event handlers.
        /// </summary>
        public void BecomeActive()
        {
            StartSubscriptions();
        }
        /// <summary>
        /// Counterpart of BecomeActive. PropertyChanged handlers stay attached while inactive, so
        /// the item lists keep updating.
        /// </summary>
        public void BecomeInactive()
        {
            StopSubscriptions();
        }
        #endregion

        #region Finalizer
        /// <summary>
        /// Runs only once nothing references the page; while instrument events still hold handlers,
        /// it does not run.
        /// </summary>
        ~TestPage1ViewModel()
        {
            StopSubscriptions();
            DetachFromHearingSystem(hearingSystem);
        }

        /// <summary>
        /// The hearing model and the instruments outlive the page, so their handlers go with its
        /// view; until then they keep it reachable and the finalizer does not run.
        /// </summary>
        public override void ViewDestroy()
        {
            // Unhooks from the model first, so a system change arriving during teardown cannot
            // reattach this page.
            _hearingModel.CurrentHearingSystemChanged -= OnCurrentHearingSystemChanged;
            StopSubscriptions();
            DetachFromHearingSystem(hearingSystem);
            base.ViewDestroy();
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Applies only when the manager's error state is Unknown. Status None or Both gives both
        /// instruments the OK state, Right only the right one, and Left only the left one. The
        /// status is read afresh for the second check.
        /// </summary>
        private void SetRieInitialState()
        {
            if ((_rieManager.CurrentRieStatus.HiSide == RieErrorSide.Right || _rieManager.CurrentRieStatus.HiSide == RieErrorSide.None || _rieManager.CurrentRieStatus.HiSide == RieErrorSide.Both) && _rieManager.CurrentRieStatus.ErrorState == RieErrorState.Unknown)
            {
                (hearingSystem.GetHearingInstrumentForSide(HearingInstrumentSide.Right) as HearingInstrument).SetReceiverInEarState(RightRieOK);
            }
            if ((_rieManager.CurrentRieStatus.HiSide == RieErrorSide.Left || _rieManager.CurrentRieStatus.HiSide == RieErrorSide.None || _rieManager.CurrentRieStatus.HiSide == RieErrorSide.Both) && _rieManager.CurrentRieStatus.ErrorState == RieErrorState.Unknown)
            {
                (hearingSystem.GetHearingInstrumentForSide(HearingInstrumentSide.Left) as HearingInstrument).SetReceiverInEarState(LeftRieOK);
            }
        }

        #region Event handlers
        /// <summary>
        /// Rebuilds every setting item and raises all properties when one of the listed instrument
        /// properties changes. Any other property name is ignored, and the sender is used only to
        /// name the compared properties.
        /// </summary>
        private void HearingInstrumentPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            IHearingInstrument hi = sender as IHearingInstrument;

            if (
                e.PropertyName == PropertyUtility.GetPropertyName(() => hi.State) ||
                e.PropertyName == PropertyUtility.GetPropertyName(() => hi.BatteryLevel) ||
                e.PropertyName == PropertyUtility.GetPropertyName(() => hi.BatteryChargerState) ||
                e.PropertyName == PropertyUtility.GetPropertyName(() => hi.IsDeviceConnected) ||
                e.PropertyName == "MixInState" ||
                e.PropertyName == PropertyUtility.GetPropertyName(() => hi.IsRemoteControlPaired) ||
                e.PropertyName == PropertyUtility.GetPropertyName(() => hi.Info) ||
                e.PropertyName == PropertyUtility.GetPropertyName(() => hi.IsBTBPaired)
            )
            {
                // Items come first, then properties, so a view reacting to the property refresh
                // already sees updated items.
                ReCreateHISettingLists();
                RaiseAllPropertiesChanged();
                return;
            }
        }
        /// <summary>
        /// Any side other than Left is treated as Right, and only the matching RSSI string property
        /// is raised.
        /// </summary>
        private void OnRSSIUpdate(object sender, RSSIUpdatedEventArgs e)
        {
            if ((sender as IHearingInstrument).Side == HearingInstrumentSide.Left)
            {
                rssiInfoLeft = e.RSSIInfo;
                RaisePropertyChanged(() => RSSICurrentValuedBLeft);
            }
            else
            {
                rssiInfoRight = e.RSSIInfo;
                RaisePropertyChanged(() => RSSICurrentValuedBRight);
            }
        }
        #endregion

        /// <summary>
        /// P1, P2 and P4 allow device adjustment; every other program index returns false.
        /// </summary>
        private static bool IsProgramWithConfigurableDevice(ProgramIndex programIndex)
        {
            return (programIndex == ProgramIndex.P1 || programIndex == ProgramIndex.P2 || programIndex == ProgramIndex.P4);
        }

        #region Set State Methods
        /// <summary>
        /// If the instrument already has the requested state, SetState is skipped. In that case no
        /// PropertyChanged event would arrive, so all properties are raised to make a toggled view
        /// switch re-read the unchanged state.
        /// </summary>
        private void SetHearingInstrumentState(HearingInstrumentSide side, HearingInstrumentState state)
        {
            HearingInstrument hi = hearingSystem.GetHearingInstrumentForSide(side) as HearingInstrument;
            if (hi.State != state)
            {
                hi.SetState(state);
            }
            else
            {
                RaiseAllPropertiesChanged();
            }
        }

        /// <summary>
        /// Passes the value through unchanged. The only caller here uses 0.5 right after entering
        /// Connecting.
        /// </summary>
        private void SetHearingInstrumentConnectingProgress(HearingInstrumentSide side, double progress)
        {
            HearingInstrument hi = hearingSystem.GetHearingInstrumentForSide(side) as HearingInstrument;
            hi.SetConnectingProgress(progress);
        }

        /// <summary>
        /// Shared by both Selected*BatteryLevel setters; the byte is already converted.
        /// </summary>
        private void SetBatteryStatus(HearingInstrumentSide side, byte level)
        {
            HearingInstrument hi = hearingSystem.GetHearingInstrumentForSide(side) as HearingInstrument;
            hi.SetBatteryLevel(level);
        }

        /// <summary>
        /// Goes through the public setters, so the level is written to the instrument and the
        /// property change is raised from one place.
        /// </summary>
        private void SelectedBatteryLevel(HearingInstrumentSide side, string level)
        {
            if (side == HearingInstrumentSide.Left)
            {
                SelectedLeftBatteryLevel = level;
            }
            else
            {
                SelectedRightBatteryLevel = level;
            }
        }

        /// <summary>
        /// Flips between the maximum and 1. At the maximum it goes to 1, and from any other level,
        /// such as 4, it goes to the maximum. SelectedBatteryLevel then writes the same level again
        /// through the setter to raise SelectedLeft/RightBatteryLevel.
        /// </summary>
        private void ToggleBatteryStatus(HearingInstrumentSide side)
        {
            HearingInstrument hi = hearingSystem.GetHearingInstrumentForSide(side) as HearingInstrument;
            byte newLevel = hi.BatteryLevel == HearingGlobals.MaxBatteryLevel ? (byte)1 : HearingGlobals.MaxBatteryLevel;
            hi.SetBatteryLevel(newLevel);
            SelectedBatteryLevel(side, newLevel.ToString());
        }

        /// <summary>
        /// FullyCharged goes to Charging, and every other charger state, Charging included, goes to
        /// FullyCharged.
        /// </summary>
        private void ToggleChargingState(HearingInstrumentSide side)
        {
            HearingInstrument hi = hearingSystem.GetHearingInstrumentForSide(side) as HearingInstrument;
            HIBatteryChargerState newState = hi.BatteryChargerState == HIBatteryChargerState.FullyCharged ? HIBatteryChargerState.Charging : HIBatteryChargerState.FullyCharged;
            hi.SetBatteryChargerState(newState);
        }

        /// <summary>
        /// Reads the availability flag and stored payload for the side. "N/A" is returned without
        /// touching rssiInfo, so a side that has not reported yet is never dereferenced while
        /// unavailable.
        /// </summary>
        private string GetRSSICurrentValuedB(HearingInstrumentSide side)
        {
            bool isAvailable = side == HearingInstrumentSide.Left ? RSSIAvailableLeft : RSSIAvailableRight;
            RSSIInfo rssiInfo = side == HearingInstrumentSide.Left ? rssiInfoLeft : rssiInfoRight;
            return isAvailable ? rssiInfo.CurrentValuedB.ToString() : "N/A";
        }

        /// <summary>
        /// HasDevice is not set directly. The selected program's category is flipped, and HasDevice
        /// is compared before and after. P1 or P4 toggles Generic and StreamerCat200, and P2
        /// toggles Generic and TvStreamerCat255. Any non-Generic category, for example Streamer,
        /// becomes Generic. Other programs change nothing.
        /// </summary>
        private void ToggleHasDevice(HearingInstrumentSide side)
        {
            HearingInstrument hi = hearingSystem.GetHearingInstrumentForSide(side) as HearingInstrument;
            bool oldValue = hi.HasDevice;
            Program program = hi.GetSelectedProgram() as Program;

            if (program.Index == ProgramIndex.P1 || program.Index == ProgramIndex.P4)
            {
                program.SetCategory(program.Category == ProgramCategory.Generic ? ProgramCategory.StreamerCat200 : ProgramCategory.Generic);
                RaisePropertyChanged(() => IsDeviceConnectedLeft);
                RaisePropertyChanged(() => IsDeviceConnectedRight);
            }
            else if (program.Index == ProgramIndex.P2)
            {
                program.SetCategory(program.Category == ProgramCategory.Generic ? ProgramCategory.TvStreamerCat255 : ProgramCategory.Generic);
                RaisePropertyChanged(() => IsDeviceConnectedLeft);
                RaisePropertyChanged(() => IsDeviceConnectedRight);
            }

            // No change means no instrument event will rebuild the lists, so bindings are
            // refreshed here to put the switch back.
            if (hi.HasDevice == oldValue)
            {
                RaiseAllPropertiesChanged();
            }
        }

        /// <summary>
        /// Same pattern as ToggleHasDevice: when the setter leaves the value unchanged, all
        /// properties are raised so the switch reflects the real value.
        /// </summary>
        private void ToggleIsDeviceConnected(HearingInstrumentSide side)
        {
            HearingInstrument hi = hearingSystem.GetHearingInstrumentForSide(side) as HearingInstrument;
            bool oldValue = hi.IsDeviceConnected;
            hi.SetIsDeviceConnected(!hi.IsDeviceConnected);
            if (hi.IsDeviceConnected == oldValue)
            {
                RaiseAllPropertiesChanged();
            }
        }
        /// <summary>
        /// Turning iPhone on from Btb replaces Btb, because both share MixInState. Turning it off
        /// always leaves Off.
        /// </summary>
        private void ToggleiPhoneMixInState(HearingInstrumentSide side)
        { 
            HearingInstrument hi = hearingSystem.GetHearingInstrumentForSide(side) as HearingInstrument;
            HIMixInState newState = (hi.MixInState == HIMixInState.IPhone) ? HIMixInState.Off : HIMixInState.IPhone;
            hi.SetMixInState(newState);
        }

        /// <summary>
        /// Mirror of the iPhone toggle: Btb goes to Off, and Off or IPhone goes to Btb.
        /// </summary>
        private void ToggleBTBMixInState(HearingInstrumentSide side)
        {
            HearingInstrument hi = hearingSystem.GetHearingInstrumentForSide(side) as HearingInstrument;
            HIMixInState newState = hi.MixInState == HIMixInState.Btb ? HIMixInState.Off : HIMixInState.Btb;
            hi.SetMixInState(newState);
        }

        /// <summary>
        /// Flips the pairing flag. The resulting instrument event rebuilds the lists when the
        /// property actually changes.
        /// </summary>
        private void ToggleIsRemoteControlPaired(HearingInstrumentSide side)
        {
            HearingInstrument hi = hearingSystem.GetHearingInstrumentForSide(side) as HearingInstrument;
            hi.SetIsRemoteControlPaired(!hi.IsRemoteControlPaired);
        }

        private void ToggleIsBTBPaired(HearingInstrumentSide side)
        {
            HearingInstrument hi = hearingSystem.GetHearingInstrumentForSide(side) as HearingInstrument;
            hi.SetIsBTBPaired(!hi.IsBTBPaired);
        }

        /// <summary>
        /// Flipping rechargeability also resets the charger to FullyCharged, so a side switched
        /// from charging to non-rechargeable does not keep reporting Charging. IsCharging is then
        /// raised directly for that side.
        /// </summary>
        private void ToggleRechargeable(HearingInstrumentSide side)
        {
            if (side == HearingInstrumentSide.Right)
            {
                HearingInstrument hi = hearingSystem.GetHearingInstrumentForSide(HearingInstrumentSide.Right) as HearingInstrument;
                hi.SetRechargeableStatus(!hi.BatteryChargingSupported);
                hi.SetBatteryChargerState(HIBatteryChargerState.FullyCharged);
                RaisePropertyChanged(() => IsChargingRight);
            }
            else
            {
                HearingInstrument hi = hearingSystem.GetHearingInstrumentForSide(HearingInstrumentSide.Left) as HearingInstrument;
                hi.SetRechargeableStatus(!hi.BatteryChargingSupported);
                hi.SetBatteryChargerState(HIBatteryChargerState.FullyCharged);
                RaisePropertyChanged(() => IsChargingLeft);
            }
        }

        /// <summary>
        /// Chooses the array from the manager's current status, not from the instrument. A side
        /// that now reports an error receives its OK array, and otherwise its NotOK array. The page
        /// learns of the result only through later status or instrument events.
        /// </summary>
        private void ToggleRieErrorDetected(HearingInstrumentSide side)
        {
            HearingInstrument hi = hearingSystem.GetHearingInstrumentForSide(side) as HearingInstrument;

            byte[] state;
            if (side == HearingInstrumentSide.Right)
            {
                if (RieErrorDetectedRight)
                    state = RightRieOK;
                else
                    state = RightRieNotOK;
            }
            else
            {
                if (RieErrorDetectedLeft)
                    state = LeftRieOK;
                else
                    state = LeftRieNotOK;
            }

            hi.SetReceiverInEarState(state);
        }


        #endregion

        #region Start/End subscriptions to model messages
        /// <summary>
        /// Subscribes to both cached instruments. Calling it twice without a stop would attach
        /// OnRSSIUpdate twice and deliver each update twice.
        /// </summary>
        private void StartSubscriptions()
        {
            hiLeft.RSSIUpdated += OnRSSIUpdate;
            hiRight.RSSIUpdated += OnRSSIUpdate;
        }

        /// <summary>
        /// Removing a handler that is not attached is harmless for events, so this can also run
        /// from ViewDestroy and the finalizer after BecomeInactive.
        /// </summary>
        private void StopSubscriptions()
        {
            hiLeft.RSSIUpdated -= OnRSSIUpdate;
            hiRight.RSSIUpdated -= OnRSSIUpdate;
        }
        #endregion

        #region Attach/detach to/from Hearing System and HI's
        /// <summary>
        /// Handlers must leave the old instruments while hiLeft and hiRight still point at them.
        /// Attach then replaces the fields, and RSSI subscriptions are restarted on the new pair
        /// whether or not the page is active.
        /// </summary>
        private void OnCurrentHearingSystemChanged(IHearingSystem oldHearingSystem, IHearingSystem newHearingSystem)
        {
            StopSubscriptions();
            DetachFromHearingSystem(oldHearingSystem);
            AttachToHearingSystem(newHearingSystem);
            StartSubscriptions();
        }

        /// <summary>
        /// Caches both instruments, hooks their PropertyChanged, and raises all properties. The
        /// setting items are rebuilt only by later instrument events or the constructor.
        /// </summary>
        private void AttachToHearingSystem(IHearingSystem newHearingSystem)
        {
            hearingSystem = newHearingSystem;
            hiLeft = hearingSystem.HILeft;
            hiRight = hearingSystem.HIRight;

            hiLeft.PropertyChanged += HearingInstrumentPropertyChanged;
            hiRight.PropertyChanged += HearingInstrumentPropertyChanged;

            RaiseAllPropertiesChanged();
        }

        /// <summary>
        /// Works from the system passed in rather than the cached fields, so it unhooks the correct
        /// instruments during a swap.
        /// </summary>
        private void DetachFromHearingSystem(IHearingSystem oldHearingSystem)
        {
            oldHearingSystem.HILeft.PropertyChanged -= HearingInstrumentPropertyChanged;
            oldHearingSystem.HIRight.PropertyChanged -= HearingInstrumentPropertyChanged;
        }
        #endregion

        #region rie defined static arrays

        /// <summary>
        /// Whole messages handed to SetReceiverInEarState, one array per side and per OK/NotOK
        /// state, selected in SetRieInitialState and ToggleRieErrorDetected.
        /// </summary>
        private readonly byte[] RightRieOK = new byte[] { 0x01, 0x07, 0x10, 0x00, 0x01, 0x02, 0x00, 0x00, 0xA0, 0x82, 0xF7, 0x76, 0x00, 0x00, 0x81, 0x78, 0x10, 0x00, 0x01, 0x02, 0x00, 0x00, 0xA0, 0x82, 0xF7, 0x76, 0x00, 0x00, 0x81, 0x78 };
        private readonly byte[] LeftRieOK = new byte[] { 0x01, 0x07, 0x10, 0x01, 0x01, 0x02, 0x00, 0x00, 0xA0, 0xE3, 0xF6, 0x76, 0x00, 0x00, 0x81, 0x41, 0x10, 0x01, 0x01, 0x02, 0x00, 0x00, 0xA0, 0xE3, 0xF6, 0x76, 0x00, 0x00, 0x81, 0x41 };

        private readonly byte[] RightRieNotOK = new byte[] { 0x01, 0x06, 0x10, 0x00, 0x01, 0x02, 0x00, 0x00, 0xA0, 0x82, 0xF7, 0x76, 0x00, 0x00, 0x81, 0x78, 0x10, 0x00, 0x01, 0x02, 0x00, 0x00, 0xA0, 0x82, 0xF7, 0x76, 0x00, 0x00, 0x81, 0x78 };
        private readonly byte[] LeftRieNotOK = new byte[] { 0x01, 0x06, 0x10, 0x01, 0x01, 0x02, 0x00, 0x00, 0xA0, 0xE3, 0xF6, 0x76, 0x00, 0x00, 0x81, 0x41, 0x10, 0x01, 0x01, 0x02, 0x00, 0x00, 0xA0, 0xE3, 0xF6, 0x76, 0x00, 0x00, 0x81, 0x41 };

        #endregion

        /// <summary>
        /// Creates the fixed item slots that ReCreateHISettingLists indexes into. The loop runs
        /// twice, giving 4 state items, 4 battery items plus one more (5), 2 device, 2 mix-in and 2
        /// accessory items. One receiver item is added after the loop.
        /// </summary>
        private void SetupLists()
        {
            for (int i = 0; i < 2; i++)
            {
                HISettings.Add(new HISettingItemViewModel());
                HISettings.Add(new HISettingItemViewModel());
                HIBatterySettings.Add(new HISettingItemViewModel());
                HIBatterySettings.Add(new HISettingItemViewModel());
                HIDeviceSettings.Add(new HISettingItemViewModel());
                HIMixInSettings.Add(new HISettingItemViewModel());
                HIAccessorySettings.Add(new HISettingItemViewModel());
            }
            HIBatterySettings.Add(new HISettingItemViewModel());
            HIRieSettings.Add(new HISettingItemViewModel());


            // Sections wrap the collections themselves, so the view shows items added above and
            // any later edits to them.
            HISettingSections.Add(new HISettingSectionViewModel { Name = "Hearing Instruments", Settings = HISettings });
            HISettingSections.Add(new HISettingSectionViewModel { Name = "BatteryLevels", Settings = HIBatterySettings });
            HISettingSections.Add(new HISettingSectionViewModel { Name = "Devices", Settings = HIDeviceSettings });
            HISettingSections.Add(new HISettingSectionViewModel { Name = "Mix-In state", Settings = HIMixInSettings });
            HISettingSections.Add(new HISettingSectionViewModel { Name = "Accessoires", Settings = HIAccessorySettings });
            HISettingSections.Add(new HISettingSectionViewModel { Name = "Receiver Detection", Settings = HIRieSettings });

            // A byte counter from 1 to 10 inclusive, producing ten entries.
            for (byte level = 1; level <= 10; level++)
            {
                TestBatteryLevels.Add(level.ToString());
            }
        }

        /// <summary>
        /// Reassigns properties on the existing items instead of replacing them, so the collections
        /// raise no add or remove events. Every index used here must stay within the counts created
        /// in SetupLists.
        /// </summary>
        private void ReCreateHISettingLists()
        {
            var hi = HISettings[0];
            hi.Name = "Not Used";
            hi.LeftButtonSelected = HIStateNotUsedLeft;
            hi.RightButtonSelected = HIStateNotUsedRight;
            hi.LeftButtonEnabled = DemoMode;
            hi.RightButtonEnabled = DemoMode;
            hi.LeftButtonSelectCommand = OnNotUsedHISwitchLeftToggleCommand;
            hi.RightButtonSelectCommand = OnNotUsedHISwitchRightToggleCommand;

            hi = HISettings[1];
            hi.Name = "Paired";
            hi.LeftButtonSelected = HIStatePairedLeft;
            hi.RightButtonSelected = HIStatePairedRight;
            hi.LeftButtonEnabled = DemoMode;
            hi.RightButtonEnabled = DemoMode;
            hi.LeftButtonSelectCommand = OnPairedHISwitchLeftToggleCommand;
            hi.RightButtonSelectCommand = OnPairedHISwitchRightToggleCommand;

            hi = HISettings[2];
            hi.Name = "Connecting";
            hi.LeftButtonSelected = HIStateConnectingLeft;
            hi.RightButtonSelected = HIStateConnectingRight;
            hi.LeftButtonEnabled = DemoMode;
            hi.RightButtonEnabled = DemoMode;
            hi.LeftButtonSelectCommand = OnConnectingHISwitchLeftToggleCommand;
            hi.RightButtonSelectCommand = OnConnectingHISwitchRightToggleCommand;

            hi = HISettings[3];
            hi.Name = "Connected";
            hi.LeftButtonSelected = HIStateConnectedLeft;
            hi.RightButtonSelected = HIStateConnectedRight;
            hi.LeftButtonEnabled = DemoMode;
            hi.RightButtonEnabled = DemoMode;
            hi.LeftButtonSelectCommand = OnConnectedHISwitchLeftToggleCommand;
            hi.RightButtonSelectCommand = OnConnectedHISwitchRightToggleCommand;


            // The battery-level spinner shares the charging enable rule and shows the current
            // level strings. The one TestBatteryLevels collection feeds both sides.
            hi = HIBatterySettings[0];
            hi.Name = "BatteryLevel";
            hi.LeftButtonEnabled = IsChargingLeftEnabled;
            hi.RightButtonEnabled = IsChargingRightEnabled;
            hi.LeftSideValue = SelectedLeftBatteryLevel;
            hi.RightSideValue = SelectedRightBatteryLevel;
            hi.LeftSpinnerSelectCommand = OnBatteryLevelSelectLeftCommand;
            hi.RightSpinnerSelectCommand = OnBatteryLevelSelectRightCommand;
            hi.RightSideValues = hi.LeftSideValues = TestBatteryLevels;

            // Selected when the level equals 10. Pressing it runs ToggleBatteryStatus, and it is
            // enabled only on demo-connected sides.
            hi = HIBatterySettings[1];
            hi.Name = "BatteryLow";
            hi.LeftButtonSelected = BatteryLevelMaxLeft;
            hi.RightButtonSelected = BatteryLevelMaxRight;
            hi.LeftButtonEnabled = DemoModeHIConnectedLeft;
            hi.RightButtonEnabled = DemoModeHIConnectedRight;
            hi.LeftButtonSelectCommand = OnBatterySwitchLeftToggleCommand;
            hi.RightButtonSelectCommand = OnBatterySwitchRightToggleCommand;


            hi = HIBatterySettings[2];
            hi.Name = "Charging";
            hi.LeftButtonSelected = IsChargingLeft;
            hi.RightButtonSelected = IsChargingRight;
            hi.LeftButtonEnabled = IsChargingLeftEnabled;
            hi.RightButtonEnabled = IsChargingRightEnabled;
            hi.LeftButtonSelectCommand = OnChargingLeftToggleCommand;
            hi.RightButtonSelectCommand = OnChargingRightToggleCommand;


            hi = HIBatterySettings[3];
            hi.Name = "Rechargeable";
            hi.LeftButtonSelected = IsRechargeableLeft;
            hi.RightButtonSelected = IsRechargeableRight;
            hi.LeftButtonEnabled = DemoMode;
            hi.RightButtonEnabled = DemoMode;
            hi.LeftButtonSelectCommand = OnIsRechargeableLeftSwitchToggleCommand;
            hi.RightButtonSelectCommand = OnIsRechargeableRightSwitchToggleCommand;

            // The fifth battery slot sets only its enabled flags, from RSSI availability, with no
            // command or selection.
            hi = HIBatterySettings[4];
            hi.Name = "RSSI (dB)";
            hi.LeftButtonEnabled = RSSIAvailableLeft;
            hi.RightButtonEnabled = RSSIAvailableRight;

            // Selection shows HasDevice, while enablement requires a demo connection and a P1, P2
            // or P4 program.
            hi = HIDeviceSettings[0];
            hi.Name = "Has Device";
            hi.LeftButtonSelected = HasDeviceLeft;
            hi.RightButtonSelected = HasDeviceRight;
            hi.LeftButtonEnabled = HasDeviceAdjustmentAllowedLeft;
            hi.RightButtonEnabled = HasDeviceAdjustmentAllowedRight;
            hi.LeftButtonSelectCommand = OnHasDeviceSwitchLeftToggleCommand;
            hi.RightButtonSelectCommand = OnHasDeviceSwitchRightToggleCommand;

            // Enabled only when the selected program's category is Streamer, which is not one of
            // the two categories ToggleHasDevice assigns.
            hi = HIDeviceSettings[1];
            hi.Name = "Connected";
            hi.LeftButtonSelected = IsDeviceConnectedLeft;
            hi.RightButtonSelected = IsDeviceConnectedRight;
            hi.LeftButtonEnabled = DemoModeHIConnectedHasStreamerDeviceLeft;
            hi.RightButtonEnabled = DemoModeHIConnectedHasStreamerDeviceRight;
            hi.LeftButtonSelectCommand = OnIsDeviceConnectedSwitchLeftToggleCommand;
            hi.RightButtonSelectCommand = OnIsDeviceConnectedSwitchRightToggleCommand;

            hi = HIMixInSettings[0];
            hi.Name = "iPhone";
            hi.LeftButtonSelected = IsiPhoneMixInLeft;
            hi.RightButtonSelected = IsiPhoneMixInRight;
            hi.LeftButtonEnabled = IsiPhoneMixInLeftEnabled;
            hi.RightButtonEnabled = IsiPhoneMixInRightEnabled;
            hi.LeftButtonSelectCommand = OniPhoneMixInLeftToggleCommand;
            hi.RightButtonSelectCommand = OniPhoneMixInRightToggleCommand;

            hi = HIMixInSettings[1];
            hi.Name = "BTB";
            hi.LeftButtonSelected = IsBTBMixInLeft;
            hi.RightButtonSelected = IsBTBMixInRight;
            hi.LeftButtonEnabled = IsBTBMixInLeftEnabled;
            hi.RightButtonEnabled = IsBTBMixInRightEnabled;
            hi.LeftButtonSelectCommand = OnBTBMixInLeftToggleCommand;
            hi.RightButtonSelectCommand = OnBTBMixInRightToggleCommand;

            hi = HIAccessorySettings[0];
            hi.Name = "Remote Ctrl";
            hi.LeftButtonSelected = IsRemoteControlPairedLeft;
            hi.RightButtonSelected = IsRemoteControlPairedRight;
            hi.LeftButtonEnabled = DemoMode;
            hi.RightButtonEnabled = DemoMode;
            hi.LeftButtonSelectCommand = OnIsRemoteControlPairedSwitchLeftToggleCommand;
            hi.RightButtonSelectCommand = OnIsRemoteControlPairedSwitchRightToggleCommand;

            hi = HIAccessorySettings[1];
            hi.Name = "BTB";
            hi.LeftButtonSelected = IsBTBPairedLeft;
            hi.RightButtonSelected = IsBTBPairedRight;
            hi.LeftButtonEnabled = DemoMode;
            hi.RightButtonEnabled = DemoMode;
            hi.LeftButtonSelectCommand = OnIsBTBPairedSwitchLeftToggleCommand;
            hi.RightButtonSelectCommand = OnIsBTBPairedSwitchRightToggleCommand;


            // Selection comes from the manager status. Pressing the switch sends the opposite OK
            // or NotOK array to that side.
            hi = HIRieSettings[0];
            hi.Name = "Error Detected";
            hi.LeftButtonSelected = RieErrorDetectedLeft;
            hi.RightButtonSelected = RieErrorDetectedRight;
            hi.LeftButtonEnabled = DemoMode;
            hi.RightButtonEnabled = DemoMode;
            hi.LeftButtonSelectCommand = OnRieErrorDetectedLeftSwitchToggleCommand;
            hi.RightButtonSelectCommand = OnRieErrorDetectedRightSwitchToggleCommand;
        }
        #endregion
    }
}
