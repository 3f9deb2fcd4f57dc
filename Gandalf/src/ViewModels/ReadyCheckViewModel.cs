/*
 * Runs a three-step readiness checklist (Bluetooth powered on, hearing instrument batteries, phone
 * battery) and shows each result as a nullable flag mirrored into a radio button item. Refresh
 * resets all three flags to undefined, then checks them in order with pauses between steps, and
 * stops early when Bluetooth or the hearing instrument step fails. BLE state events and phone
 * battery events also update their flags outside of Refresh. Every flag change goes through
 * SetRadioState, which raises OkStateChanged so listeners can re-read IsAllOk and
 * AreAllChecksPerformed. When instruments are missing, a reconnect dialog may open; dismissing it
 * either calls the cancellation handler or runs Refresh again unless the instance has been
 * disposed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using MvvmCross.Core.ViewModels;

using Model;
using Gandalf.Services;
using Gandalf.Classes;
using Gandalf.ViewModels.EntryFlow.Elements;
using Gandalf.ViewModels.Common;

using Common;
using Common.Logging;

using Plugin.Battery.Abstractions;

namespace Gandalf.ViewModels
{
    /// <summary>
    /// ReadyCheck VM
    /// </summary>
    public class ReadyCheckViewModel : MvxViewModel, IDisposable
    {
        // min battery level on mobile device
        public const float MinimumMobileDeviceBatteryLevel = 25f;
        // time to flip the circles
        private const int RefreshIntervalDelay = 1500;

        /// <summary>
        /// Used only to warn when a paired instrument cannot be found during the AllowDisconnected
        /// check.
        /// </summary>
        private static readonly ILogger logger = LogProvider.LogManager.GetLogger<ReadyCheckViewModel>();
        #region Constants
        private const String DebugPrefix = "#### ReadyCheckViewModel: ";
        #endregion

        #region Fields
        private GNColor titleBackgroundColor;
        private LabelViewModel title;
        private ReadyCheckRadioButtonViewModel bluetoothCheck;
        private ReadyCheckRadioButtonViewModel hiBatteryCheck;
        private ReadyCheckRadioButtonViewModel mobileBatteryCheck;

        /// <summary>
        /// Tri-state results: null means not checked yet (Undefined radio state), true means passed
        /// (Selected) and false means failed (Unselected).
        /// </summary>
        private bool? isBluetoothOK;
        private bool? isHIBatteryOK;
        private bool? isMobileBatteryOK;

        /// <summary>
        /// Set to null by Dispose, which is why Refresh tests it for null before reading the state.
        /// </summary>
        private BLE.IBLEManager bleManager;

        private IHearingModel hearingModel;
        /// <summary>
        /// In demo mode the Bluetooth and phone battery results come from here, while the hearing
        /// instrument result is still computed from the hearing system.
        /// </summary>
        private ReadyCheckDemoModeResults demoModeResults;

        // battery status
        private IBatteryStatusService batteryStatusService = MvvmCross.Platform.Mvx.GetSingleton<IBatteryStatusService>();

        // Cancellation
        private readonly Action cancellationHandler;

        private bool isDisposed = false;
        /// <summary>
        /// Guards Refresh against running twice at once and is exposed read-only through
        /// IsRefreshing.
        /// </summary>
        private volatile bool isRefreshing;
        /// <summary>
        /// Counts reconnect dialogs shown. Cancel is offered once the count reaches
        /// ReconnectCancelAvailableCount, so with 3 it appears from the third dialog on.
        /// </summary>
        private int reconnectDialogCount;

        private const int ReconnectCancelAvailableCount = 3;
        #endregion

        #region Constructors
        /// <summary>
        /// Passes null demo results, so the chained constructor creates a default
        /// ReadyCheckDemoModeResults.
        /// </summary>
        public ReadyCheckViewModel(Action cancellationHandler = null)
            : this(null, cancellationHandler)
        {
        }

        /// <summary>
        /// Subscribes to BLE state and phone battery events, and both subscriptions stay active
        /// until Dispose. The check items are created after the subscriptions, so an early event
        /// reaches SetRadioState while the item is still null and only the flag is stored.
        /// </summary>
        public ReadyCheckViewModel(ReadyCheckDemoModeResults demoModeResults, Action cancellationHandler)
        {
            this.cancellationHandler = cancellationHandler;
            this.demoModeResults = demoModeResults ?? new ReadyCheckDemoModeResults();

            bleManager = MvvmCross.Platform.Mvx.GetSingleton<BLE.IBLEManager>();
            bleManager.OnStateChanged += OnBLEStateChanged;

            hearingModel = MvvmCross.Platform.Mvx.GetSingleton<IHearingModel>();

            // Register battery listener
            batteryStatusService.BatteryChanged += BatteryStatusService_BatteryChanged;

            // Unlike the other properties, TitleBackgroundColor raises no change notification, so
            // its value is assigned here before any binding reads it.
            TitleBackgroundColor = SharedThemeManager.LightTheme.BackgroundDialog;

            Title = new LabelViewModel
            {
                Text = new StringsIds("EntryflowPrepareChecklistTitle"),
                FontStyle = SharedThemeManager.LightTheme.FontStyles.BodyLeft
            };
            BluetoothCheck = new ReadyCheckRadioButtonViewModel
            {
                Text = new LabelViewModel
                {
                    Text = new StringsIds("EntryflowPrepareChecklistItem1"),
                    FontStyle = SharedThemeManager.LightTheme.FontStyles.BodyLeft
                }
            };
            HIBatteryCheck = new ReadyCheckRadioButtonViewModel
            {
                Text = new LabelViewModel
                {
                    Text = new StringsIds("EntryflowPrepareChecklistItem2"),
                    FontStyle = SharedThemeManager.LightTheme.FontStyles.BodyLeft
                }
            };
            MobileBatteryCheck = new ReadyCheckRadioButtonViewModel
            {
                Text = new LabelViewModel
                {
                    Text = new StringsIds("EntryflowPrepareChecklistItem3"),
                    FontStyle = SharedThemeManager.LightTheme.FontStyles.BodyLeft
                }
            };
        }
        #endregion Constructors

        #region Notifications
        public event EventHandler OkStateChanged;
        /// <summary>
        /// Raised by SetRadioState on every flag change and once more when Refresh finishes,
        /// whether Refresh completed or returned early.
        /// </summary>
        private void OnOkStateChanged()
        {
            OkStateChanged.Raise(this, EventArgs.Empty);
        }

        public bool? IsBluetoothOK
        {
            get { return isBluetoothOK; }
            // The order is field, then property notification, then radio state, so OkStateChanged
            // fires only after the new value can be read.
            private set
            {
                isBluetoothOK = value;
                RaisePropertyChanged(() => IsBluetoothOK);
                SetRadioState(value, BluetoothCheck);
            }
        }
        public bool? IsHIBatteryOK
        {
            get { return isHIBatteryOK; }
            private set
            {
                isHIBatteryOK = value;
                RaisePropertyChanged(() => IsHIBatteryOK);
                SetRadioState(value, HIBatteryCheck);
            }
        }
        public bool? IsMobileBatteryOK
        {
            get { return isMobileBatteryOK; }
            private set
            {
                isMobileBatteryOK = value;
                RaisePropertyChanged(() => IsMobileBatteryOK);
                SetRadioState(value, MobileBatteryCheck);
            }
        }

        /// <summary>
        /// Set when instruments are missing or not fully connected, and cleared at the start of
        /// each Refresh.
        /// </summary>
        public bool IsReconnectNeeded { get; private set; }

        /// <summary>
        /// When true, a failed hearing instrument check opens the reconnect dialog itself. Dispose
        /// sets it back to false.
        /// </summary>
        public bool AutoShowReconnectDialog { get; set; }

        /// <summary>
        /// Gets whether all checks have succeeded
        /// </summary>
        public bool IsAllOk
        {
            // A null flag counts as not OK. For example, while Refresh is between steps with only
            // Bluetooth passed, this is false.
            get { return IsBluetoothOK == true && IsHIBatteryOK == true && IsMobileBatteryOK == true; }
        }

        /// <summary>
        /// Gets whether all checks are completeted
        /// </summary>
        public bool AreAllChecksPerformed
        {
            // This is true even when checks failed. It stays false after an early return in
            // Refresh because the later flags remain null.
            get { return IsBluetoothOK.HasValue && IsHIBatteryOK.HasValue && IsMobileBatteryOK.HasValue; }
        }
        #endregion Notifications

        #region Properties

        /// <summary>
        /// Background color of the Title Label
        /// </summary>
        public GNColor TitleBackgroundColor
        {
            get { return titleBackgroundColor; }
            set
            {
                titleBackgroundColor = value;
            }
        }

        /// <summary>
        /// Title label
        /// </summary>
        public LabelViewModel Title
        {
            get { return title; }
            set
            {
                title = value;
                RaisePropertyChanged(() => Title);
            }
        }

        /// <summary>
        /// Bluetooth check item
        /// </summary>
        public ReadyCheckRadioButtonViewModel BluetoothCheck
        {
            get { return bluetoothCheck; }
            set
            {
                bluetoothCheck = value;
                RaisePropertyChanged(() => BluetoothCheck);
            }
        }

        /// <summary>
        /// HIs battery check item
        /// </summary>
        public ReadyCheckRadioButtonViewModel HIBatteryCheck
        {
            get { return hiBatteryCheck; }
            set
            {
                hiBatteryCheck = value;
                RaisePropertyChanged(() => HIBatteryCheck);
            }
        }

        /// <summary>
        /// Mobile device battery check item
        /// </summary>
        public ReadyCheckRadioButtonViewModel MobileBatteryCheck
        {
            get { return mobileBatteryCheck; }
            set
            {
                mobileBatteryCheck = value;
                RaisePropertyChanged(() => MobileBatteryCheck);
            }
        }

        /// <summary>
        /// Switches the hearing instrument step from checking battery levels of connected
        /// instruments to only checking that each paired instrument can still be found.
        /// </summary>
        public bool AllowDisconnected { get; set; }

        public bool IsRefreshing { get { return isRefreshing; } }
        #endregion

        #region Methods
        public async Task Refresh()
        {
            // This is a plain read-then-write on the flag, so it only skips a call made while an
            // earlier Refresh is still awaiting.
            if (isRefreshing)
                return; // we do not want multiple reruns, so we just check for reruns here - Task is not a thread safe way to handle this.

            isRefreshing = true;
            try
            {
                // The assignment runs right to left (Bluetooth, then hearing instrument, then
                // phone), and each one sets its item to Undefined and raises OkStateChanged.
                IsMobileBatteryOK = IsHIBatteryOK = IsBluetoothOK = (bool?)null;
                IsReconnectNeeded = false;
                // The pause keeps the undefined state visible before the first result appears, and
                // each later pause separates the steps in the same way.
                await Task.Delay(RefreshIntervalDelay);

                if (bleManager != null)
                    UpdateBluetoothEnabledState(bleManager.State);

                // After this return, the hearing instrument and phone flags stay null, so
                // AreAllChecksPerformed remains false.
                if (IsBluetoothOK == false)
                    return; // we don't want to check for a ready HI battery level and mobile battery if the first pre-requisite is not satisfied - and show the reconnect dialog

                await Task.Delay(RefreshIntervalDelay);

                await UpdateHearingAidChargedLevelState();

                // IsReconnectNeeded is checked as well because either path that sets it also sets
                // IsHIBatteryOK to false.
                if (IsReconnectNeeded || IsHIBatteryOK != true)
                    return;// we don't want to check for a ready mobile battery if the second pre-requisite is not satisfied - and show the reconnect dialog

                await Task.Delay(RefreshIntervalDelay);

                // Null after Dispose, in which case the phone flag stays null.
                if (batteryStatusService != null)
                {
                    UpdateMobileBatteryStatus(batteryStatusService.Status, batteryStatusService.RemainingChargePercent);
                    await Task.Delay(RefreshIntervalDelay);
                }
            }
            finally
            {
                // Runs on every exit, including early returns and exceptions, so the guard is
                // always released and listeners get a final notification.
                isRefreshing = false;

                OnOkStateChanged();
            }
        }

        /// <summary>
        /// Ignores the event argument and reads the manager's current state instead.
        /// </summary>
        private void OnBLEStateChanged(BLE.BLEState state) { UpdateBluetoothEnabledState(bleManager.State); }

        /// <summary>
        /// Can fire at any time, even while Refresh is still on an earlier step, so the phone flag
        /// may be set out of the usual order.
        /// </summary>
        private void BatteryStatusService_BatteryChanged(object sender, System.EventArgs e)
        {
            BatteryStatus status = batteryStatusService.Status;
            int remainingChargePercent = batteryStatusService.RemainingChargePercent;

            UpdateMobileBatteryStatus(status, remainingChargePercent);
        }

        /// <summary>
        /// Maps the flag onto the item: null becomes Undefined, true becomes Selected and false
        /// becomes Unselected.
        /// </summary>
        private void SetRadioState(bool? value, ReadyCheckRadioButtonViewModel model)
        {
            if (model == null)
                return; // not constructed yet

            if (!value.HasValue)
            {
                model.State = RadioButtonElementViewModel.RadioButtonState.Undefined;
            }
            else
            {
                model.State = value.Value
                    ? RadioButtonElementViewModel.RadioButtonState.Selected : RadioButtonElementViewModel.RadioButtonState.Unselected;
            }

            OnOkStateChanged();
        }

        private void UpdateBluetoothEnabledState(BLE.BLEState state)
        {
            // Demo mode takes the stored demo result and ignores the real adapter state.
            if (hearingModel.DemoMode)
            {
                IsBluetoothOK = demoModeResults.IsBluetoothOK;
                return;
            }
            // Only PoweredOn passes, and every other BLE state gives false.
            IsBluetoothOK = state == BLE.BLEState.PoweredOn;
        }

        /// <summary>
        /// Sets IsHIBatteryOK through one of three paths: demo mode, the AllowDisconnected presence
        /// check, or the battery level check of a fully connected system.
        /// </summary>
        private async Task UpdateHearingAidChargedLevelState()
        {
            if (hearingModel.DemoMode)
            {
                // In demo mode the result comes from the hearing system's low-battery report
                // rather than from demoModeResults.
                IsHIBatteryOK = !hearingModel.CurrentHearingSystem.AnyLowBatteries();
                return;
            }

            if (AllowDisconnected)
            {
                var fwMgr = MvvmCross.Platform.Mvx.GetSingleton<IFirmwareUpdateManager>();

                // ToArray copies the paired list before the loop awaits, so changes to the hearing
                // system during the awaits do not affect the enumeration.
                foreach (var hi in hearingModel.CurrentHearingSystem.GetPairedHearingInstruments().ToArray())
                {
                    var mode = await fwMgr.GetFirmwareUpdateHIModeAsync(hi.Info.HIID, true);
                    // The first instrument reported as NotFound fails the step and stops the loop,
                    // so the remaining instruments are not queried.
                    var missingHi = mode == FirmwareUpdateManagerHIMode.NotFound;
                    if (missingHi)
                    {
                        logger.Warn("Did not find {0} hi", hi.Side);
                        IsHIBatteryOK = false;
                        IsReconnectNeeded = true;
                        if (AutoShowReconnectDialog)
                            AskUserToReconnectHIs();
                        return;
                    }
                }
                // Reached only when every paired instrument was found. Battery levels are not
                // checked on this path.
                IsHIBatteryOK = true;
            }
            else
            {
                if (hearingModel.CurrentHearingSystem.HearingSystemFullyConnected())
                {
                    foreach (var hi in hearingModel.CurrentHearingSystem.GetConnectedHearingInstruments()) // disconnected do not report battery level
                    {
                        var level = GetBatteryLevel(hi);
                        // The first instrument with an insufficient level fails the step.
                        if (!HIBatteryLevelIsSufficient(level))
                        {
                            IsHIBatteryOK = false;
                            return;
                        }
                    }
                    IsHIBatteryOK = true;
                }
                else
                {
                    // A system that is not fully connected fails without any battery levels being
                    // read.
                    IsReconnectNeeded = true;
                    IsHIBatteryOK = false;
                    if (AutoShowReconnectDialog)
                        AskUserToReconnectHIs();
                }
            }
        }

        /// <summary>
        /// Only NotUsed and Full pass. For example, an instrument flagged IsBatteryLevelLow maps to
        /// Half and fails, and a disconnected one maps to NotConnected and fails.
        /// </summary>
        private bool HIBatteryLevelIsSufficient(BatteryLevel level)
        {
            return level == BatteryLevel.NotUsed
                || level == BatteryLevel.Full;
        }

        public void AskUserToReconnectHIs(Action completion = null)
        {
            // The counter is never reset in this class, so it counts dialogs across every Refresh
            // during the view model's lifetime.
            reconnectDialogCount++;

            // Captured by both button commands. The last button pressed decides what the dismiss
            // handler does, and a dismissal without a button leaves it false, which leads to a
            // retry.
            bool abortReadyCheck = false;

            // allow the user to cancel - when it does not work - need something
            MvxCommand cancelCmd = new MvxCommand(() =>
            {
                abortReadyCheck = true;
            });
            MvxCommand tryAgainContinueCmd = new MvxCommand(() =>
            {
                abortReadyCheck = false;
            });
            var commands = new List<DialogButtonViewModel>();
            if (reconnectDialogCount >= ReconnectCancelAvailableCount)
                commands.Add(DialogViewModelInitArguments.CreateDefaultButton(new StringsIds("CompatibilityButtonCancel"), cancelCmd, true));
            // Cancel, when present, is added first, so Try Again is always the last entry and the
            // styling below targets it by index.
            commands.Add(DialogViewModelInitArguments.CreateDefaultButton(new StringsIds("RemoteOptimizationRFXInstallationRetryButtonText"), tryAgainContinueCmd, true));
            {
                var buttonFontStyle = SharedThemeManager.LightTheme.FontStyles.Button2;
                buttonFontStyle.Weight = "Bold";
                commands[commands.Count - 1].Label.FontStyle = buttonFontStyle;  // Try Again only for now
            }

            // With fewer than two paired instruments the singular message text is chosen.
            var pairedHIsCount = hearingModel.CurrentHearingSystem.GetPairedHearingInstruments().Count;

            DialogViewModel.ShowDialog(
                // dlgPrimaryCaption
                    new StringsIds("HelpConnectivityMissingTitle"),
                 // dlgSecondaryCaption
                    (pairedHIsCount < 2) ? new StringsIds("RemoteOptimizationRFXInstallationLabelNoConnectionToHISingle") : new StringsIds("RemoteOptimizationRFXInstallationLabelNoConnectionToHI"), 
                 // commands
                    commands, 
                 // minWidth
                    float.NaN, 
                 // dlgPlacement
                    DialogPlacement.NotSet,
                 // neverShowIdentifier
                    (StringsIds)null, 
                 // ignoreDisable
                    false,
                // onDismiss
                    async (dlg) => 
                    { 
                        // Cancel only ends the check when a cancellation handler exists. If Cancel
                        // is pressed and the handler is null, the else branch runs and the check
                        // retries as if Try Again had been chosen.
                        if (abortReadyCheck && cancellationHandler != null)
                            cancellationHandler(); 
                        else if (!isDisposed)
                        {
                            if (completion != null)
                                completion();
                            // give system to time to settle - from cancel dialog to show rediness screen again
                            await Task.Delay(500);
                            // If a Refresh is already in progress, this call returns at once
                            // without running another.
                            await Refresh();
                        }
                    },
                // showMobileCancelButton
                    true,
                // orientation
                    GNOrientation.Horizontal,
                // uiIdentifier
                    UITestIDs.DialogBoxHiConnectionIssue);
        }

        // Translates a HI into GUI battery level
        private BatteryLevel GetBatteryLevel(Model.IHearingInstrument hi)
        {
            // A null instrument maps to NotUsed, which HIBatteryLevelIsSufficient accepts.
            if (hi == null)
                return BatteryLevel.NotUsed;

            var level = hi.BatteryLevel;
            // The checks run in order: a Paired instrument is NotUsed, Disconnected or Localizing
            // is NotConnected, a level of 1 or less is Empty, a low flag is Half, and anything
            // else is Full. For example, level 1 gives Empty even when the low flag is set.
            if (hi.State == Model.HearingInstrumentState.Paired)
                return BatteryLevel.NotUsed;
            else if (hi.State == Model.HearingInstrumentState.Disconnected 
                || hi.State == Model.HearingInstrumentState.Localizing)
                return BatteryLevel.NotConnected;
            else if (level <= 1)
                return BatteryLevel.Empty;
            else if (hi.IsBatteryLevelLow)
                return BatteryLevel.Half;

            return BatteryLevel.Full;
        }

        private void UpdateMobileBatteryStatus(BatteryStatus status, int level)
        {
            // Demo mode takes the stored demo result and ignores the real battery values.
            if (hearingModel.DemoMode)
            {
                IsMobileBatteryOK = demoModeResults.IsMobileBatteryOK;
                return;
            }
            // An Unknown status always fails. Otherwise the check passes at 25 percent or more, or
            // while charging: 20 percent while charging passes, 20 percent while discharging
            // fails, and exactly 25 passes.
            if (status == BatteryStatus.Unknown)
                IsMobileBatteryOK = false;
            else
                IsMobileBatteryOK = level >= MinimumMobileDeviceBatteryLevel || status == BatteryStatus.Charging;
        }

        public void Dispose()
        {
            // Finalization is suppressed before cleanup because Dispose(true) releases everything
            // the finalizer would handle.
            System.GC.SuppressFinalize(this);
            Dispose(true);
        }

        protected void Dispose(bool disposing)
        {
            // Set on both paths, including from the finalizer, so a reconnect dialog dismissed
            // later will not start a Refresh.
            isDisposed = true; // preemptive purpose
            if (disposing)
            {
                if (bleManager != null)
                {
                    bleManager.OnStateChanged -= OnBLEStateChanged;
                    bleManager = null;
                }

                if (batteryStatusService != null)
                {
                    batteryStatusService.BatteryChanged -= BatteryStatusService_BatteryChanged;
                    batteryStatusService = null;
                }

                // Drops all external subscribers so that later flag changes reach no listeners.
                OkStateChanged = null;

                // Stops any later failed check from opening the reconnect dialog.
                AutoShowReconnectDialog = false;
            }
        }

        ~ReadyCheckViewModel()
        {
            // The finalizer only marks the instance as disposed and leaves event unsubscription to
            // an explicit Dispose call.
            Dispose(false);
        }
        #endregion
    }
}
