/*
 * Backs a test page that shows the state of the current hearing system's left and right
 * instruments and, in demo mode, lets the user switch their states and flags. The constructor
 * creates one command per switch and side, takes the shared hearing model, attaches to its current
 * hearing system and builds the setting rows. Changes to a fixed set of instrument properties
 * re-raise every bound property and rebuild the rows on the main thread. RSSI updates arrive only
 * between BecomeActive and BecomeInactive. Each toggle writes through the concrete
 * HearingInstrument setters, and when a setter leaves the value unchanged, all properties are
 * raised again so the view rereads the model.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using Common;
using Gandalf.ViewModels.TestPage;
using Model;
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform;

namespace Gandalf.ViewModels
{
    public class TestPageViewModelSimple : MvxViewModel
    {
        /// <summary>
        /// Shared model that supplies DemoMode and the current hearing system; its change event is
        /// subscribed in the constructor and unsubscribed in ViewDestroy.
        /// </summary>
        private IHearingModel hearingModel;

        /// <summary>
        /// The system last attached; ViewDestroy and the finalizer detach from this one.
        /// </summary>
        private IHearingSystem hearingSystem;

        /// <summary>
        /// Cached from the attached system's HILeft; every Left property reads it, so it has to be
        /// replaced whenever the hearing system changes.
        /// </summary>
        private IHearingInstrument hiLeft;

        private IHearingInstrument hiRight;

        /// <summary>
        /// Last RSSI info reported for this side; only OnRSSIUpdate assigns it, and a
        /// hearing-system change does not reset it.
        /// </summary>
        private RSSIInfo rssiInfoLeft;

        private RSSIInfo rssiInfoRight;

        /// <summary>
        /// Read live from the model on each access; it gates most of the row buttons.
        /// </summary>
        public bool DemoMode => hearingModel.DemoMode;

        /// <summary>
        /// Each of these state flags is true only for its own state, and ReCreateHISettingLists
        /// copies them into the selected marks of the state rows.
        /// </summary>
        public bool HIStateNotUsedLeft => hiLeft.State == HearingInstrumentState.NotUsed;

        public bool HIStateNotUsedRight => hiRight.State == HearingInstrumentState.NotUsed;

        public bool HIStatePairedLeft => hiLeft.State == HearingInstrumentState.Paired;

        public bool HIStatePairedRight => hiRight.State == HearingInstrumentState.Paired;

        public bool HIStateConnectingLeft => hiLeft.State == HearingInstrumentState.Connecting;

        public bool HIStateConnectingRight => hiRight.State == HearingInstrumentState.Connecting;

        public bool HIStateConnectedLeft => hiLeft.State == HearingInstrumentState.Connected;

        public bool HIStateConnectedRight => hiRight.State == HearingInstrumentState.Connected;

        /// <summary>
        /// Enables the battery row: demo mode and the instrument connected.
        /// </summary>
        public bool DemoModeHIConnectedLeft => DemoMode && HIStateConnectedLeft;

        public bool DemoModeHIConnectedRight => DemoMode && HIStateConnectedRight;

        /// <summary>
        /// True only at level 10, which is the value ToggleBatteryStatus uses for full.
        /// </summary>
        public bool BatteryLevelMaxLeft => hiLeft.BatteryLevel == 10;

        public bool BatteryLevelMaxRight => hiRight.BatteryLevel == 10;

        /// <summary>
        /// Outside demo mode, RSSI counts as available while the instrument is connecting or
        /// connected; otherwise GetRSSICurrentValuedB returns "N/A".
        /// </summary>
        public bool RSSIAvailableLeft => !DemoMode && (HIStateConnectingLeft || HIStateConnectedLeft);

        public bool RSSIAvailableRight => !DemoMode && (HIStateConnectingRight || HIStateConnectedRight);

        /// <summary>
        /// Computed on every read; OnRSSIUpdate raises it when a new value arrives for this side.
        /// </summary>
        public string RSSICurrentValuedBLeft => GetRSSICurrentValuedB(HearingInstrumentSide.Left);

        public string RSSICurrentValuedBRight => GetRSSICurrentValuedB(HearingInstrumentSide.Right);

        /// <summary>
        /// True in demo mode with the instrument connected and program P2, P3 or P5 selected, which
        /// are the programs whose category ToggleHasDevice can switch.
        /// </summary>
        public bool HasDeviceAdjustmentAllowedLeft => DemoModeHIConnectedLeft && IsProgramWithConfigurableDevice(hiLeft.SelectedProgramIndex);

        public bool HasDeviceAdjustmentAllowedRight => DemoModeHIConnectedRight && IsProgramWithConfigurableDevice(hiRight.SelectedProgramIndex);

        public bool HasDeviceLeft => hiLeft.HasDevice;

        public bool HasDeviceRight => hiRight.HasDevice;

        /// <summary>
        /// Enables the device Connected row only when the selected program's category is Streamer.
        /// </summary>
        public bool DemoModeHIConnectedHasStreamerDeviceLeft => DemoModeHIConnectedLeft && hiLeft.GetSelectedProgram().Category == ProgramCategory.Streamer;

        public bool DemoModeHIConnectedHasStreamerDeviceRight => DemoModeHIConnectedRight && hiRight.GetSelectedProgram().Category == ProgramCategory.Streamer;

        public bool IsDeviceConnectedLeft => hiLeft.IsDeviceConnected;

        public bool IsDeviceConnectedRight => hiRight.IsDeviceConnected;

        public bool IsRemoteControlPairedLeft => hiLeft.IsRemoteControlPaired;

        public bool IsRemoteControlPairedRight => hiRight.IsRemoteControlPaired;

        public bool IsBTBPairedLeft => hiLeft.IsBTBPaired;

        public bool IsBTBPairedRight => hiRight.IsBTBPaired;

        /// <summary>
        /// These collections are cleared and refilled in place by ReCreateHISettingLists, so views
        /// stay bound to the same instances.
        /// </summary>
        public ObservableCollection<HISettingSectionViewModel> HISettingSections { get; set; } = new ObservableCollection<HISettingSectionViewModel>();

        public ObservableCollection<HISettingItemViewModel> HISettings { get; set; } = new ObservableCollection<HISettingItemViewModel>();

        public ObservableCollection<HISettingItemViewModel> HIDeviceSettings { get; set; } = new ObservableCollection<HISettingItemViewModel>();

        public ObservableCollection<HISettingItemViewModel> HIAccessorySettings { get; set; } = new ObservableCollection<HISettingItemViewModel>();

        /// <summary>
        /// Each command is created once in the constructor, and every rebuilt row receives the same
        /// instance.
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

        public MvxCommand OnHasDeviceSwitchLeftToggleCommand { get; private set; }

        public MvxCommand OnHasDeviceSwitchRightToggleCommand { get; private set; }

        public MvxCommand OnIsDeviceConnectedSwitchLeftToggleCommand { get; private set; }

        public MvxCommand OnIsDeviceConnectedSwitchRightToggleCommand { get; private set; }

        public MvxCommand OnIsRemoteControlPairedSwitchLeftToggleCommand { get; private set; }

        public MvxCommand OnIsRemoteControlPairedSwitchRightToggleCommand { get; private set; }

        public MvxCommand OnIsBTBPairedSwitchLeftToggleCommand { get; private set; }

        public MvxCommand OnIsBTBPairedSwitchRightToggleCommand { get; private set; }

        /// <summary>
        /// Caches both instruments and watches their PropertyChanged, then raises all properties
        /// because every bound flag now reads different instruments. It does not subscribe to RSSI;
        /// StartSubscriptions does that.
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
        /// Unsubscribes from the instruments of the system passed in, not from the cached fields,
        /// so the caller can pass the old system after the fields have moved on.
        /// </summary>
        private void DetachFromHearingSystem(IHearingSystem oldHearingSystem)
        {
            oldHearingSystem.HILeft.PropertyChanged -= HearingInstrumentPropertyChanged;
            oldHearingSystem.HIRight.PropertyChanged -= HearingInstrumentPropertyChanged;
        }

        /// <summary>
        /// Subscribes on the cached instruments, so it must follow AttachToHearingSystem; each call
        /// adds one more handler, so calls should pair with StopSubscriptions.
        /// </summary>
        private void StartSubscriptions()
        {
            hiLeft.RSSIUpdated += OnRSSIUpdate;
            hiRight.RSSIUpdated += OnRSSIUpdate;
        }

        /// <summary>
        /// Removes the handlers from the cached instruments, so it has to run before those fields
        /// are replaced, or the old instruments keep calling OnRSSIUpdate.
        /// </summary>
        private void StopSubscriptions()
        {
            hiLeft.RSSIUpdated -= OnRSSIUpdate;
            hiRight.RSSIUpdated -= OnRSSIUpdate;
        }

        public void BecomeActive()
        {
            StartSubscriptions();
        }

        public void BecomeInactive()
        {
            StopSubscriptions();
        }

        /// <summary>
        /// Commands are created before the rows are built because each row copies a command
        /// reference, and attaching comes before the rebuild because the copied flags read hiLeft
        /// and hiRight.
        /// </summary>
        public TestPageViewModelSimple()
        {
            OnNotUsedHISwitchLeftToggleCommand = new MvxCommand(delegate
            {
                SetHearingInstrumentState(HearingInstrumentSide.Left, HearingInstrumentState.NotUsed);
            });
            OnNotUsedHISwitchRightToggleCommand = new MvxCommand(delegate
            {
                SetHearingInstrumentState(HearingInstrumentSide.Right, HearingInstrumentState.NotUsed);
            });
            OnPairedHISwitchLeftToggleCommand = new MvxCommand(delegate
            {
                SetHearingInstrumentState(HearingInstrumentSide.Left, HearingInstrumentState.Paired);
            });
            OnPairedHISwitchRightToggleCommand = new MvxCommand(delegate
            {
                SetHearingInstrumentState(HearingInstrumentSide.Right, HearingInstrumentState.Paired);
            });
            // Besides setting the state, this sets the connecting progress to 0.5 so a connecting
            // instrument shows a progress value.
            OnConnectingHISwitchLeftToggleCommand = new MvxCommand(delegate
            {
                SetHearingInstrumentState(HearingInstrumentSide.Left, HearingInstrumentState.Connecting);
                SetHearingInstrumentConnectingProgress(HearingInstrumentSide.Left, 0.5);
            });
            OnConnectingHISwitchRightToggleCommand = new MvxCommand(delegate
            {
                SetHearingInstrumentState(HearingInstrumentSide.Right, HearingInstrumentState.Connecting);
                SetHearingInstrumentConnectingProgress(HearingInstrumentSide.Right, 0.5);
            });
            OnConnectedHISwitchLeftToggleCommand = new MvxCommand(delegate
            {
                SetHearingInstrumentState(HearingInstrumentSide.Left, HearingInstrumentState.Connected);
            });
            OnConnectedHISwitchRightToggleCommand = new MvxCommand(delegate
            {
                SetHearingInstrumentState(HearingInstrumentSide.Right, HearingInstrumentState.Connected);
            });
            OnBatterySwitchLeftToggleCommand = new MvxCommand(delegate
            {
                ToggleBatteryStatus(HearingInstrumentSide.Left);
            });
            OnBatterySwitchRightToggleCommand = new MvxCommand(delegate
            {
                ToggleBatteryStatus(HearingInstrumentSide.Right);
            });
            OnHasDeviceSwitchLeftToggleCommand = new MvxCommand(delegate
            {
                ToggleHasDevice(HearingInstrumentSide.Left);
            });
            OnHasDeviceSwitchRightToggleCommand = new MvxCommand(delegate
            {
                ToggleHasDevice(HearingInstrumentSide.Right);
            });
            OnIsDeviceConnectedSwitchLeftToggleCommand = new MvxCommand(delegate
            {
                ToggleIsDeviceConnected(HearingInstrumentSide.Left);
            });
            OnIsDeviceConnectedSwitchRightToggleCommand = new MvxCommand(delegate
            {
                ToggleIsDeviceConnected(HearingInstrumentSide.Right);
            });
            OnIsRemoteControlPairedSwitchLeftToggleCommand = new MvxCommand(delegate
            {
                ToggleIsRemoteControlPaired(HearingInstrumentSide.Left);
            });
            OnIsRemoteControlPairedSwitchRightToggleCommand = new MvxCommand(delegate
            {
                ToggleIsRemoteControlPaired(HearingInstrumentSide.Right);
            });
            OnIsBTBPairedSwitchLeftToggleCommand = new MvxCommand(delegate
            {
                ToggleIsBTBPaired(HearingInstrumentSide.Left);
            });
            OnIsBTBPairedSwitchRightToggleCommand = new MvxCommand(delegate
            {
                ToggleIsBTBPaired(HearingInstrumentSide.Right);
            });
            // The model is resolved as a singleton, so every instance of this page sees the same
            // hearing system and demo flag.
            hearingModel = Mvx.GetSingleton<IHearingModel>();
            hearingModel.CurrentHearingSystemChanged += OnCurrentHearingSystemChanged;
            AttachToHearingSystem(hearingModel.CurrentHearingSystem);
            // The setting rows copy flag values when built, so they are rebuilt whenever a
            // watched instrument property changes.
            ReCreateHISettingLists();
        }

        /// <summary>
        /// Drops the RSSI and property handlers from the attached instruments.
        /// </summary>
        ~TestPageViewModelSimple()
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
            // The model event is removed first, so a hearing-system change that arrives during
            // teardown cannot reattach this page.
            hearingModel.CurrentHearingSystemChanged -= OnCurrentHearingSystemChanged;
            StopSubscriptions();
            DetachFromHearingSystem(hearingSystem);
            base.ViewDestroy();
        }

        /// <summary>
        /// Order matters: RSSI handlers come off the cached instruments before
        /// AttachToHearingSystem replaces them, the rows are rebuilt only once the new instruments
        /// are cached, and RSSI restarts on the new pair.
        /// </summary>
        private void OnCurrentHearingSystemChanged(IHearingSystem oldHearingSystem, IHearingSystem newHearingSystem)
        {
            StopSubscriptions();
            DetachFromHearingSystem(oldHearingSystem);
            AttachToHearingSystem(newHearingSystem);
            ReCreateHISettingLists();
            StartSubscriptions();
        }

        /// <summary>
        /// Only State, BatteryLevel, IsDeviceConnected, IsRemoteControlPaired and IsBTBPaired
        /// trigger a refresh. Other properties such as HasDevice are ignored here, which is why
        /// ToggleHasDevice rebuilds the rows itself. The rebuild goes through InvokeOnMainThread
        /// because clearing and refilling the bound collections raises collection-change events for
        /// the view.
        /// </summary>
        private void HearingInstrumentPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            IHearingInstrument hi = sender as IHearingInstrument;
            if (e.PropertyName == PropertyUtility.GetPropertyName(() => hi.State) || e.PropertyName == PropertyUtility.GetPropertyName(() => hi.BatteryLevel) || e.PropertyName == PropertyUtility.GetPropertyName(() => hi.IsDeviceConnected) || e.PropertyName == PropertyUtility.GetPropertyName(() => hi.IsRemoteControlPaired) || e.PropertyName == PropertyUtility.GetPropertyName(() => hi.IsBTBPaired))
            {
                RaiseAllPropertiesChanged();
                InvokeOnMainThread(ReCreateHISettingLists);
            }
        }

        /// <summary>
        /// Any side other than Left is stored as the right side.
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

        /// <summary>
        /// Returns true for P2, P3 and P5 and false for every other index; for example, P3 gives
        /// true and P1 gives false.
        /// </summary>
        private static bool IsProgramWithConfigurableDevice(ProgramIndex programIndex)
        {
            if (programIndex != ProgramIndex.P2 && programIndex != ProgramIndex.P3)
            {
                return programIndex == ProgramIndex.P5;
            }
            return true;
        }

        /// <summary>
        /// When the instrument is already in the requested state, SetState is skipped and all
        /// properties are raised instead, so a button the user just tapped rereads the unchanged
        /// state.
        /// </summary>
        private void SetHearingInstrumentState(HearingInstrumentSide side, HearingInstrumentState state)
        {
            // The setters are called on the concrete HearingInstrument, so this cast assumes the
            // hearing system hands out that type.
            HearingInstrument hearingInstrumentForSide = hearingSystem.GetHearingInstrumentForSide(side) as HearingInstrument;
            if (hearingInstrumentForSide.State != state)
            {
                hearingInstrumentForSide.SetState(state);
            }
            else
            {
                RaiseAllPropertiesChanged();
            }
        }

        private void SetHearingInstrumentConnectingProgress(HearingInstrumentSide side, double progress)
        {
            (hearingSystem.GetHearingInstrumentForSide(side) as HearingInstrument).SetConnectingProgress(progress);
        }

        /// <summary>
        /// A full battery drops to a low level that differs by side: left goes from 10 to 2 and
        /// right from 10 to 1. Any other level, for example left at 2, goes back to 10. The refresh
        /// then comes through the BatteryLevel property change.
        /// </summary>
        private void ToggleBatteryStatus(HearingInstrumentSide side)
        {
            HearingInstrument hearingInstrument = hearingSystem.GetHearingInstrumentForSide(side) as HearingInstrument;
            byte batteryLevel;
            if (hearingInstrument.BatteryLevel == 10)
            {
                batteryLevel = 1;
                if (hearingInstrument.Side == HearingInstrumentSide.Left)
                {
                    batteryLevel++;
                }
            }
            else
            {
                batteryLevel = 10;
            }
            hearingInstrument.SetBatteryLevel(batteryLevel);
        }

        /// <summary>
        /// Returns "N/A" whenever RSSI is unavailable for the side; otherwise it returns the stored
        /// info's CurrentValuedB as text. Any side other than Left reads the right-side values.
        /// </summary>
        private string GetRSSICurrentValuedB(HearingInstrumentSide side)
        {
            bool rssiAvailable = ((side != HearingInstrumentSide.Left) ? RSSIAvailableRight : RSSIAvailableLeft);
            RSSIInfo rSSIInfo = ((side != HearingInstrumentSide.Left) ? rssiInfoRight : rssiInfoLeft);
            if (!rssiAvailable)
            {
                return "N/A";
            }
            return rSSIInfo.CurrentValuedB.ToString();
        }

        /// <summary>
        /// Switches the selected program's category. P2 and P5 alternate between Connected and
        /// Device, and P3 alternates between Connected and Accessory. A category other than
        /// Connected, such as Streamer on P2, goes to Connected. Other programs are left unchanged,
        /// but the rows are still rebuilt.
        /// </summary>
        private void ToggleHasDevice(HearingInstrumentSide side)
        {
            HearingInstrument hearingInstrument = hearingSystem.GetHearingInstrumentForSide(side) as HearingInstrument;
            // Captured before the change so the comparison below can tell whether HasDevice
            // actually changed.
            bool hasDevice = hearingInstrument.HasDevice;
            Program program = hearingInstrument.GetSelectedProgram() as Program;
            if (program.Index == ProgramIndex.P2 || program.Index == ProgramIndex.P5)
            {
                program.SetCategory((program.Category == ProgramCategory.Connected) ? ProgramCategory.Device : ProgramCategory.Connected);
                // Both sides are raised because the program change can alter IsDeviceConnected,
                // which this toggle does not set directly.
                RaisePropertyChanged(() => IsDeviceConnectedLeft);
                RaisePropertyChanged(() => IsDeviceConnectedRight);
            }
            else if (program.Index == ProgramIndex.P3)
            {
                program.SetCategory((program.Category == ProgramCategory.Connected) ? ProgramCategory.Accessory : ProgramCategory.Connected);
                RaisePropertyChanged(() => IsDeviceConnectedLeft);
                RaisePropertyChanged(() => IsDeviceConnectedRight);
            }
            // HasDevice is not among the properties watched by HearingInstrumentPropertyChanged,
            // so the rows are rebuilt here to pick up the new category.
            ReCreateHISettingLists();
            // If the category change left HasDevice as it was, all properties are raised so the
            // tapped switch returns to the model's value.
            if (hearingInstrument.HasDevice == hasDevice)
            {
                RaiseAllPropertiesChanged();
            }
        }

        /// <summary>
        /// Writes the inverted flag; if the instrument keeps the old value, all properties are
        /// raised so the view drops the tapped change.
        /// </summary>
        private void ToggleIsDeviceConnected(HearingInstrumentSide side)
        {
            HearingInstrument hearingInstrument = hearingSystem.GetHearingInstrumentForSide(side) as HearingInstrument;
            bool isDeviceConnected = hearingInstrument.IsDeviceConnected;
            hearingInstrument.SetIsDeviceConnected(!hearingInstrument.IsDeviceConnected);
            if (hearingInstrument.IsDeviceConnected == isDeviceConnected)
            {
                RaiseAllPropertiesChanged();
            }
        }

        /// <summary>
        /// No explicit refresh is needed here, because IsRemoteControlPaired is a watched property
        /// and its change event triggers the rebuild; the BTB toggle below relies on IsBTBPaired in
        /// the same way.
        /// </summary>
        private void ToggleIsRemoteControlPaired(HearingInstrumentSide side)
        {
            HearingInstrument hearingInstrument = hearingSystem.GetHearingInstrumentForSide(side) as HearingInstrument;
            hearingInstrument.SetIsRemoteControlPaired(!hearingInstrument.IsRemoteControlPaired);
        }

        private void ToggleIsBTBPaired(HearingInstrumentSide side)
        {
            HearingInstrument hearingInstrument = hearingSystem.GetHearingInstrumentForSide(side) as HearingInstrument;
            hearingInstrument.SetIsBTBPaired(!hearingInstrument.IsBTBPaired);
        }

        /// <summary>
        /// Rebuilds all three row lists from the current flags and commands, then adds the three
        /// sections in display order: instruments, devices and accessories. The section list is
        /// cleared first so that each rebuild does not add the sections again.
        /// </summary>
        private void ReCreateHISettingLists()
        {
            HISettingSections.Clear();
            HISettings.Clear();
            HISettings.Add(new HISettingItemViewModel
            {
                Name = "Not Used",
                LeftButtonSelected = HIStateNotUsedLeft,
                RightButtonSelected = HIStateNotUsedRight,
                LeftButtonEnabled = DemoMode,
                RightButtonEnabled = DemoMode,
                LeftButtonSelectCommand = OnNotUsedHISwitchLeftToggleCommand,
                RightButtonSelectCommand = OnNotUsedHISwitchRightToggleCommand
            });
            HISettings.Add(new HISettingItemViewModel
            {
                Name = "Paired",
                LeftButtonSelected = HIStatePairedLeft,
                RightButtonSelected = HIStatePairedRight,
                LeftButtonEnabled = DemoMode,
                RightButtonEnabled = DemoMode,
                LeftButtonSelectCommand = OnPairedHISwitchLeftToggleCommand,
                RightButtonSelectCommand = OnPairedHISwitchRightToggleCommand
            });
            HISettings.Add(new HISettingItemViewModel
            {
                Name = "Connecting",
                LeftButtonSelected = HIStateConnectingLeft,
                RightButtonSelected = HIStateConnectingRight,
                LeftButtonEnabled = DemoMode,
                RightButtonEnabled = DemoMode,
                LeftButtonSelectCommand = OnConnectingHISwitchLeftToggleCommand,
                RightButtonSelectCommand = OnConnectingHISwitchRightToggleCommand
            });
            HISettings.Add(new HISettingItemViewModel
            {
                Name = "Connected",
                LeftButtonSelected = HIStateConnectedLeft,
                RightButtonSelected = HIStateConnectedRight,
                LeftButtonEnabled = DemoMode,
                RightButtonEnabled = DemoMode,
                LeftButtonSelectCommand = OnConnectedHISwitchLeftToggleCommand,
                RightButtonSelectCommand = OnConnectedHISwitchRightToggleCommand
            });
            HISettings.Add(new HISettingItemViewModel
            {
                Name = "Battery",
                LeftButtonSelected = BatteryLevelMaxLeft,
                RightButtonSelected = BatteryLevelMaxRight,
                LeftButtonEnabled = DemoModeHIConnectedLeft,
                RightButtonEnabled = DemoModeHIConnectedRight,
                LeftButtonSelectCommand = OnBatterySwitchLeftToggleCommand,
                RightButtonSelectCommand = OnBatterySwitchRightToggleCommand
            });
            // The RSSI row has no commands or selected marks; only its enabled flags change,
            // following RSSI availability.
            HISettings.Add(new HISettingItemViewModel
            {
                Name = "RSSI (dB)",
                LeftButtonEnabled = RSSIAvailableLeft,
                RightButtonEnabled = RSSIAvailableRight
            });
            // The device rows are enabled per side: Has Device by HasDeviceAdjustmentAllowed and
            // Connected only for a streamer program.
            HIDeviceSettings.Clear();
            HIDeviceSettings.Add(new HISettingItemViewModel
            {
                Name = "Has Device",
                LeftButtonSelected = HasDeviceLeft,
                RightButtonSelected = HasDeviceRight,
                LeftButtonEnabled = HasDeviceAdjustmentAllowedLeft,
                RightButtonEnabled = HasDeviceAdjustmentAllowedRight,
                LeftButtonSelectCommand = OnHasDeviceSwitchLeftToggleCommand,
                RightButtonSelectCommand = OnHasDeviceSwitchRightToggleCommand
            });
            HIDeviceSettings.Add(new HISettingItemViewModel
            {
                Name = "Connected",
                LeftButtonSelected = IsDeviceConnectedLeft,
                RightButtonSelected = IsDeviceConnectedRight,
                LeftButtonEnabled = DemoModeHIConnectedHasStreamerDeviceLeft,
                RightButtonEnabled = DemoModeHIConnectedHasStreamerDeviceRight,
                LeftButtonSelectCommand = OnIsDeviceConnectedSwitchLeftToggleCommand,
                RightButtonSelectCommand = OnIsDeviceConnectedSwitchRightToggleCommand
            });
            HIAccessorySettings.Clear();
            HIAccessorySettings.Add(new HISettingItemViewModel
            {
                Name = "Remote Ctrl",
                LeftButtonSelected = IsRemoteControlPairedLeft,
                RightButtonSelected = IsRemoteControlPairedRight,
                LeftButtonEnabled = DemoMode,
                RightButtonEnabled = DemoMode,
                LeftButtonSelectCommand = OnIsRemoteControlPairedSwitchLeftToggleCommand,
                RightButtonSelectCommand = OnIsRemoteControlPairedSwitchRightToggleCommand
            });
            HIAccessorySettings.Add(new HISettingItemViewModel
            {
                Name = "BTB",
                LeftButtonSelected = IsBTBPairedLeft,
                RightButtonSelected = IsBTBPairedRight,
                LeftButtonEnabled = DemoMode,
                RightButtonEnabled = DemoMode,
                LeftButtonSelectCommand = OnIsBTBPairedSwitchLeftToggleCommand,
                RightButtonSelectCommand = OnIsBTBPairedSwitchRightToggleCommand
            });
            // Each section points to one of the collection instances refilled above, so the item
            // lists are shared and never replaced.
            HISettingSections.Add(new HISettingSectionViewModel
            {
                Name = "Hearing Instruments",
                Settings = HISettings
            });
            HISettingSections.Add(new HISettingSectionViewModel
            {
                Name = "Devices",
                Settings = HIDeviceSettings
            });
            HISettingSections.Add(new HISettingSectionViewModel
            {
                Name = "Accessoires",
                Settings = HIAccessorySettings
            });
        }
    }
}
