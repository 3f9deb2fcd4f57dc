/*
 * Runs a step-by-step readiness check before a hearing-instrument operation may start. It checks
 * Bluetooth power, connection of the paired hearing instruments, that no audio is streaming,
 * hearing-instrument battery or firmware-update mode, and the phone's battery. Refresh drives each
 * pass: it writes five tri-state flags in order and stops early when Bluetooth, connection or
 * streaming fails. Once past its first await, Refresh's finally block calls OnOkStateChanged,
 * whose SetErrorItems either invokes the success handler or rebuilds the shared page elements and
 * footer with the first failing check's message and a Retry button. Bluetooth and phone-battery
 * events update their flags between passes, and demo mode reads flags from the supplied demo
 * results instead of hardware. Dispose must be called to detach from the singleton services'
 * events.
 */
using Common;
using Common.Logging;
using Gandalf.Classes;
using Gandalf.Services;
using Gandalf.ViewModels.Common;
using Gandalf.ViewModels.Common.Factories;
using Gandalf.ViewModels.Common.Pages;
using Gandalf.ViewModels.EntryFlow.Elements;
using MvvmCross.Core.ViewModels;
using Plugin.Battery.Abstractions;
using BLE;
using Model;
using CyveZo.XPlatform.Helpers;
using CyveZo.XPlatform.Logging;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;

namespace Gandalf.ViewModels
{
    public class ReadyCheckListViewModel : MvxViewModel, IDisposable
    {
        /// <summary>
        /// Phone battery percentage at or above which the mobile check passes even when not
        /// charging; compared against the integer percent reported by the battery service.
        /// </summary>
        public const float MinimumMobileDeviceBatteryLevel = 25f;
        /// <summary>
        /// Pause inserted between consecutive check steps in Refresh so each flag change is visible
        /// on its own.
        /// </summary>
        private const int RefreshIntervalDelay = 50; // ms

        private const string DebugPrefix = "#### ReadyCheckListViewModel: ";

        private GNColor titleBackgroundColor;
        private IconViewModel errorImage;
        private LabelViewModel errorBody;
        private LabelViewModel errorHeader;
        /// <summary>
        /// The five check flags are tri-state: null means not yet checked in the current pass, true
        /// passed, false failed. Refresh resets all to null at the start of each pass.
        /// </summary>
        private bool? isBluetoothOK;
        private bool? isHIBatteryOK;
        private bool? isMobileBatteryOK;
        private bool? isStreamingOK;
        private bool? isConnectionOK;
        private IBLEManager bleManager;
        private readonly IHearingModel hearingModel;
        /// <summary>
        /// Fixed flag values used instead of real hardware checks when the hearing model reports
        /// demo mode; never null after construction.
        /// </summary>
        private readonly ReadyCheckListDemoModeResults demoModeResults;
        private readonly Action cancellationHandler;
        private readonly Action successHandler;
        private static readonly ILogger logger = LogProvider.LogManager.GetLogger<ReadyCheckListViewModel>();
        private readonly ObservableCollection<PageElementViewModel> pageElements;

        private bool isDisposed;
        private FooterViewModel footer;
        private bool isRefreshing;
        private bool showGeneralError;
        private bool showBleError;
        private IMvxCommand cancelButtonCommand;
        private ToolbarButtonViewModel cancelButton;

        /// <summary>
        /// Resolved as a singleton when the field is initialised, before the constructor body
        /// subscribes to its BatteryChanged event. Set to null by Dispose, which is why Refresh
        /// null-checks it.
        /// </summary>
        private IBatteryStatusService batteryStatusService = MvvmCross.Platform.Mvx.GetSingleton<IBatteryStatusService>();

        FontStyle TitleFonstyle = SharedThemeManager.LightTheme.FontStyles.Title;
        FontStyle BodyFonstyle = SharedThemeManager.LightTheme.FontStyles.SmartButtonInactive;

        /// <summary>
        /// Counts how many reconnect dialogs this instance has shown; only ever incremented, so
        /// once the cancel option appears it stays for later prompts.
        /// </summary>
        private int reconnectDialogCount;
        private const int ReconnectCancelAvailableCount = 3;

        public ReadyCheckListViewModel(FooterViewModel footer, Action successHandler, ObservableCollection<PageElementViewModel> pageElements,
            Action cancellationHandler = null) : this(footer, successHandler, pageElements, null, cancellationHandler)
        {
        }

        /// <summary>
        /// Both constructors end here; the shorter one passes null demo results, which are replaced
        /// by a default instance. Subscribing to the Bluetooth manager and battery service ties
        /// this object to long-lived singletons until Dispose detaches the handlers.
        /// </summary>
        public ReadyCheckListViewModel(FooterViewModel footer, Action successHandler, ObservableCollection<PageElementViewModel> pageElements, ReadyCheckListDemoModeResults demoModeResults, Action cancellationHandler)
        {
            this.cancellationHandler = cancellationHandler;
            this.successHandler = successHandler;
            this.pageElements = pageElements;
            this.footer = footer;

            this.demoModeResults = demoModeResults ?? new ReadyCheckListDemoModeResults();
            this.bleManager = MvvmCross.Platform.Mvx.GetSingleton<IBLEManager>();
            this.bleManager.OnStateChanged += OnBLEStateChanged;

            this.hearingModel = MvvmCross.Platform.Mvx.GetSingleton<IHearingModel>();

            this.batteryStatusService.BatteryChanged += BatteryStatusService_BatteryChanged;

            TitleBackgroundColor = SharedThemeManager.LightTheme.BackgroundDialog;
            
            ErrorImage = new IconViewModel { NormalColor = SharedThemeManager.LightTheme.Element };
            
            ErrorHeader = new LabelViewModel { FontStyle = TitleFonstyle };
            HeaderInformation = MessagePageElementViewModel.CreateHeaderWithText(new StringsIds("RemoteOptimizationRFXInstallationLabelInstallUpdatePleaseWait"));

            ErrorBody = new LabelViewModel { FontStyle = BodyFonstyle };

            // The Bluetooth button gets an empty command here, so pressing it does nothing unless
            // a caller replaces the command.
            ErrorTurnOnBluetoothButton = ButtonViewModelFactory.CreateButton(string.Empty, new StringsIds("BluetoothEnableButtonText"), new MvxCommand(() => { }), ColorStyles.Light);
            ErrorTurnOnBluetoothButton.ShowBorder = true;
        }

        public event EventHandler OkStateChanged;

        /// <summary>
        /// Rebuilds the error page or fires the success handler first, then notifies listeners, so
        /// subscribers see the page already updated for the new state.
        /// </summary>
        private void OnOkStateChanged()
        {
            this.SetErrorItems();
            this.OkStateChanged.Raise(this);
        }

        public MessagePageElementViewModel HeaderInformation { get; set; }

        // "checkpoint_bluetooth", "checkpoint_connection", "checkpoint_streamer", "checkpoint_power_aid", "checkpoint_power_mobile"
        public IconViewModel ErrorImage
        {
            get { return errorImage; }
            set
            {
                errorImage = value;
                RaisePropertyChanged("ErrorImage");
            }
        }

        public LabelViewModel ErrorBody
        {
            get { return errorBody; }
            set
            {
                errorBody = value;
                RaisePropertyChanged("ErrorBody");
            }
        }

        public LabelViewModel ErrorHeader
        {
            get { return errorHeader; }
            set
            {
                errorHeader = value;
                RaisePropertyChanged("ErrorHeader");
            }
        }

        public ButtonViewModel ErrorTurnOnBluetoothButton { get; private set; }

        public bool? IsBluetoothOK
        {
            get
            {
                return isBluetoothOK;
            }
            private set
            {
                isBluetoothOK = value;
                RaisePropertyChanged("IsBluetoothOK");
            }
        }

        public bool? IsStreamingOK
        {
            get
            {
                return isStreamingOK;
            }
            private set
            {
                isStreamingOK = value;
                RaisePropertyChanged("IsStreamingOK");
            }
        }

        public bool? IsHIBatteryOK
        {
            get
            {
                return isHIBatteryOK;
            }
            private set
            {
                isHIBatteryOK = value;
                RaisePropertyChanged("IsHIBatteryOK");
            }
        }

        public bool? IsMobileBatteryOK
        {
            get
            {
                return isMobileBatteryOK;
            }
            private set
            {
                isMobileBatteryOK = value;
                RaisePropertyChanged("IsMobileBatteryOK");
            }
        }

        public bool? IsConnectionOK
        {
            get
            {
                return isConnectionOK;
            }
            private set
            {
                isConnectionOK = value;
                RaisePropertyChanged("IsConnectionOK");
            }
        }

        public bool IsReconnectNeeded { get; private set; }

        public bool AutoShowReconnectDialog { get; set; }

        /// <summary>
        /// Reads only Bluetooth and the two battery flags. Within a Refresh pass the
        /// hearing-instrument battery flag is set only after connection and streaming have passed,
        /// and every flag is reset at the start of a pass, so true here implies those checks passed
        /// too.
        /// </summary>
        public bool IsAllOk
        {
            get
            {
                return IsBluetoothOK == true &&
                IsHIBatteryOK == true &&
                IsMobileBatteryOK == true;
            }
        }

        /// <summary>
        /// True once all three flags read by IsAllOk hold a value. Stays false when a pass stops
        /// early at connection or streaming, because the battery flags remain null.
        /// </summary>
        public bool AreAllChecksPerformed
        {
            get
            {
                return IsBluetoothOK.HasValue &&
                       IsHIBatteryOK.HasValue &&
                       IsMobileBatteryOK.HasValue;
            }
        }

        public GNColor TitleBackgroundColor
        {
            get
            {
                return this.titleBackgroundColor;
            }
            set
            {
                this.titleBackgroundColor = value;
            }
        }

        /// <summary>
        /// Selects the connection rule: when true, instruments not fully connected can still pass
        /// unless one is in firmware update mode. When false, the whole hearing system must be
        /// fully connected.
        /// </summary>
        public bool AllowDisconnected { get; set; }

        public bool IsRefreshing
        {
            get { return this.isRefreshing; }
            set
            {
                this.isRefreshing = value;
                RaisePropertyChanged("IsRefreshing");
            }
        }

        public bool ShowGeneralError
        {
            get
            {
                return showGeneralError;
            }
            set
            {
                this.showGeneralError = value;
                RaisePropertyChanged("ShowGeneralError");
            }
        }

        public bool ShowBleError
        {
            get
            {
                return showBleError;
            }
            set
            {
                this.showBleError = value;
                RaisePropertyChanged("ShowBleError");
            }
        }

        /// <summary>
        /// Setting the command while checks are not all passing reruns SetErrorItems, which
        /// recreates the footer cancel button bound to the new command.
        /// </summary>
        public IMvxCommand CancelButtonCommand
        {
            get
            {
                return this.cancelButtonCommand;
            }
            set
            {
                this.SetProperty(ref this.cancelButtonCommand, value, "CancelButtonCommand");
                if (!IsAllOk)
                {
                    SetErrorItems();
                }
            }
        }

        /// <summary>
        /// Keeps the footer in step with the field: the previous button is removed before the new
        /// one is stored, and a non-null new one is added. Assigning null just removes the current
        /// cancel button.
        /// </summary>
        ToolbarButtonViewModel CancelButton
        {
            get { return cancelButton; }
            set
            {
                if (cancelButton != null)
                {
                    footer.ButtonList.Remove(cancelButton);
                }

                this.SetProperty(ref this.cancelButton, value, "CancelButton");

                if (value != null)
                {
                    footer.AddButton(value);
                }
            }
        }

        /// <summary>
        /// async void, so callers cannot await the pass; the IsRefreshing flag drops any call made
        /// while a pass is running. Timing example for a full passing run: 1000 ms initial wait
        /// plus six 50 ms steps (five if the battery service is gone) gives about 1300 ms, plus the
        /// firmware mode queries.
        /// </summary>
        public async void Refresh()
        {
            if (IsRefreshing) return;

            // Swaps in the waiting layout and removes the cancel button before the first await, so
            // the user sees the check start at once.
            ShowCheckingViewModels();

            IsRefreshing = true;
            ShowGeneralError = false;
            ShowBleError = false;

            // As animating the image may appear to be looping the first check needs more delay
            await Task.Delay(1000);

            try
            {
                // Clearing every flag makes AreAllChecksPerformed and IsAllOk false for the rest
                // of the pass, so a stale success from an earlier pass cannot trigger the success
                // handler.
                IsBluetoothOK = IsHIBatteryOK = IsMobileBatteryOK = IsStreamingOK = IsConnectionOK = null;
                IsReconnectNeeded = false;

                await Task.Delay(RefreshIntervalDelay);

                // bleManager is null after Dispose; IsBluetoothOK then stays null and the next
                // line does not return, so the pass goes on to the connection check.
                if (this.bleManager != null)
                {
                    this.UpdateBluetoothEnabledState(this.bleManager.State);
                }

                // Returning here still runs the finally block, so the Bluetooth error page is
                // shown.
                if (IsBluetoothOK == false) return;

                await Task.Delay(RefreshIntervalDelay);
                if (AllowDisconnected)
                {
                    // Even with disconnects allowed, a fully connected system passes without
                    // querying firmware modes.
                    if (hearingModel.CurrentHearingSystem.HearingSystemFullyConnected())
                    {
                        IsConnectionOK = true;
                    }
                    else
                    {
                        // Only instruments not in the Disconnected state are queried. Normal and
                        // Unknown modes count as connected; one instrument in firmware update mode
                        // fails the connection check.
                        var fwMgr = MvvmCross.Platform.Mvx.GetSingleton<IFirmwareUpdateManager>();
                        bool isConnectionOk = true;
                        foreach (IHearingInstrument hi in hearingModel.CurrentHearingSystem.GetPairedHearingInstruments().Where(x=>x.State != HearingInstrumentState.Disconnected))
                        {
                            // The loop stops after the first aid in firmware update mode, so
                            // isConnectionOk stays false for the rest of the pass.
                            if (!isConnectionOk)
                            {
                                break;
                            }

                            // When a paired hearing instrument is detected by the UI, check for possibility of it being
                            // in firmware update mode, because it might have been paired in that mode, so still needs ti
                            // be reconnected normally to activate updating when connecting in RFX module
                            var hiMode = await fwMgr.GetFirmwareUpdateHIModeAsync(hi.Info.HIID, true);
                            switch (hiMode)
                            {
                                case FirmwareUpdateManagerHIMode.Normal:
                                case FirmwareUpdateManagerHIMode.Unknown:
                                    isConnectionOk = true;
                                    break;
                                case FirmwareUpdateManagerHIMode.InFirmwareUpdate:
                                    isConnectionOk = false;
                                    break;
                            }
                        }

                        // With no non-disconnected paired instruments the loop body never runs and
                        // the check passes with its initial true.
                        IsConnectionOK = isConnectionOk;
                    }
                }
                else
                {
                    IsConnectionOK = hearingModel.CurrentHearingSystem.HearingSystemFullyConnected();
                }
                // Connection failure stops the pass before streaming and batteries are checked, so
                // those flags stay null and SetErrorItems shows the connection error.
                if (IsConnectionOK == false) return;

                await Task.Delay(RefreshIntervalDelay);
                // Any connected instrument streaming audio fails this step and ends the pass; the
                // battery flags remain null.
                if (IsStreamingAudio())
                {
                    IsStreamingOK = false;
                    return;
                }
                IsStreamingOK = true;

                await Task.Delay(RefreshIntervalDelay);
                // Skipped after Dispose, leaving the mobile flag null and therefore IsAllOk false.
                if (batteryStatusService != null)
                {
                    this.UpdateMobileBatteryStatus(batteryStatusService.Status, batteryStatusService.RemainingChargePercent);
                    await Task.Delay(RefreshIntervalDelay);
                }

                await Task.Delay(RefreshIntervalDelay);

                // Sets IsHIBatteryOK and may set IsReconnectNeeded and open the reconnect dialog
                // when AutoShowReconnectDialog is on.
                await UpdateHearingAidChargedLevelState();
                if (IsReconnectNeeded || IsHIBatteryOK != true) return;
            }
            finally
            {
                IsRefreshing = false;
                OnOkStateChanged();
            }
        }

        /// <summary>
        /// Lays out the waiting page: two empty spacer messages, the please-wait header, another
        /// empty message and a loading indicator. ShowError later replaces these elements with the
        /// same leading layout.
        /// </summary>
        private void ShowCheckingViewModels()
        {
            CancelButton = null;
            HeaderInformation.Message.Text = new StringsIds("RemoteOptimizationRFXInstallationLabelInstallUpdatePleaseWait");
            this.pageElements.Reload(MessagePageElementViewModel.CreateHeaderMessageWithText(new StringsIds()),
                                     MessagePageElementViewModel.CreateHeaderMessageWithText(new StringsIds()),
                                     MessagePageElementViewModel.CreateHeaderWithText(new StringsIds("RemoteOptimizationRFXInstallationLabelInstallUpdatePleaseWait")),
                                     MessagePageElementViewModel.CreateHeaderMessageWithText(new StringsIds()),
                                     new LoadingViewModel{Message = new StringsIds()});
        }

        /// <summary>
        /// Returns a fixed token for the first non-passing check, in Bluetooth, hearing battery,
        /// mobile battery order. When a pass stops at connection or streaming, IsHIBatteryOK is
        /// still null, so the result is "HIBattery".
        /// </summary>
        public string GetReadyCheckReason()
        {
            if(IsAllOk) return "AllChecksOK";
            if(IsBluetoothOK != true) return "BlueTooth";
            if(IsHIBatteryOK != true) return "HIBattery";
            if(IsMobileBatteryOK != true) return "MobileBattery";

            return "Unknown";
        }

        /// <summary>
        /// Ignores the event argument and re-reads the manager's current state. Only the Bluetooth
        /// flag changes; the error page is not rebuilt until the next OnOkStateChanged call.
        /// </summary>
        private void OnBLEStateChanged(BLEState state)
        {
            this.UpdateBluetoothEnabledState(this.bleManager.State);
        }

        /// <summary>
        /// Re-reads status and percent from the service rather than event data. Like the Bluetooth
        /// handler, it updates only the flag and does not redraw the page.
        /// </summary>
        private void BatteryStatusService_BatteryChanged(object sender, EventArgs e)
        {
            BatteryStatus status = batteryStatusService.Status;
            int batteryCharge = batteryStatusService.RemainingChargePercent;

            UpdateMobileBatteryStatus(status, batteryCharge);
        }

        /// <summary>
        /// The button's Click is bound to whatever CancelButtonCommand holds at creation time,
        /// which is why the command setter rebuilds the button.
        /// </summary>
        private ToolbarButtonViewModel CreateCancelbutton()
        {
            return new ToolbarButtonViewModel
            {
                ButtonType = ToolbarButtonType.Cancel,
                Click = this.CancelButtonCommand,
                HorizontalAlignment = Alignment.Right,
                Label = null,
                Icon = new IconViewModel { IconName = "icon_close_m", NormalColor = SharedThemeManager.LightTheme.Element },
                IconHorizontalAlignment = Alignment.Left,
            };
        }

        /// <summary>
        /// Picks the first failing check in the order Bluetooth, connection, streaming, hearing
        /// battery, mobile battery, and shows only that one. The order matches Refresh, so the
        /// shown error is the step where the pass stopped.
        /// </summary>
        private void SetErrorItems()
        {
            HearingSystemConfiguration cfg = hearingModel.CurrentHearingSystem.GetHearingSystemConfiguration();

            var batDevices = hearingModel.CurrentHearingSystem.GetPairedHearingInstruments();
            // True when any paired instrument supports battery charging; this chooses the
            // rechargeable wording for the hearing battery message.
            var hasChargingCase = batDevices.Any((hi) => hi.BatteryChargingSupported);

            if (IsAllOk)
            {
                // The cancel button is removed before the success handler runs, so the footer no
                // longer offers cancel once checks pass.
                CancelButton = null;
                // All checks ok - attempt to start Field Test...
                successHandler();
                return;
            }
            else
            {
                string imageName = null;
                StringsIds title = null;
                StringsIds description = null;
                StringsIds headerInfo = null;

                // A cancel button is offered only when a command has been assigned.
                if (this.CancelButtonCommand != null)
                {
                    CancelButton = CreateCancelbutton();
                }

                // Bluetooth errors set ShowBleError while every other error sets ShowGeneralError;
                // Refresh clears both at the start of each pass.
                if (IsBluetoothOK != true)
                {
                    headerInfo = new StringsIds("RFXInstallationErrorBluetoothHeader");
                    imageName = "checkpoint_bluetooth";
                    title = new StringsIds("BluetoothEnableButtonText");
                    description = new StringsIds("RFXInstallationErrorBluetoothBody");

                    ShowBleError = true;
                    ShowError(headerInfo, imageName, title, description);
                }
                else
                {
                    if (IsConnectionOK != true)
                    {
                        headerInfo = new StringsIds("RFXInstallationErrorNoConnectionHeader");
                        imageName = "checkpoint_connection";
                        // Single-instrument systems get singular wording for both title and body.
                        title = cfg == HearingSystemConfiguration.Single ? new StringsIds("RFXInstallationErrorNoConnectionTitleSingle") : new StringsIds("RFXInstallationErrorNoConnectionTitle");
                        description = cfg == HearingSystemConfiguration.Single ? new StringsIds("RFXInstallationErrorNoConnectionBodySingle") : new StringsIds("RFXInstallationErrorNoConnectionBody");
                        ShowGeneralError = true;

                        ShowError(headerInfo, imageName, title, description);
                    }
                    else
                    {
                        if (IsStreamingOK != true)
                        {
                            headerInfo = new StringsIds("RFXInstallationErrorStreamerHeader");
                            imageName = "checkpoint_streamer";
                            title = new StringsIds("RemoteOptimizationRftInstallTurnOffTitle");
                            description = new StringsIds("RFXInstallationErrorStreamerBody");
                            ShowGeneralError = true;

                            ShowError(headerInfo, imageName, title, description);
                        }
                        else
                        {
                            if (IsHIBatteryOK != true)
                            {
                                // Title and body are chosen from rechargeable or standard wording
                                // and from the system configuration.
                                headerInfo = new StringsIds("RFXInstallationErrorHIBatteryHeader");
                                imageName = "checkpoint_power_aid";
                                if (hasChargingCase)
                                {
                                    title = cfg == HearingSystemConfiguration.Single ? new StringsIds("RFXInstallationErrorRHIBatteryTitle") : new StringsIds("RFXInstallationErrorRHIBatteryTitleSingle");
                                    description = cfg == HearingSystemConfiguration.Single ? new StringsIds("RFXInstallationErrorRHIBatteryBody") : new StringsIds("RFXInstallationErrorRHIBatteryBodySingle");
                                }
                                else
                                {
                                    title = cfg == HearingSystemConfiguration.Single ? new StringsIds("RFXInstallationErrorHIBatteryTitle") : new StringsIds("RFXInstallationErrorHIBatteryTitleSingle");
                                    description = cfg == HearingSystemConfiguration.Single ? new StringsIds("RFXInstallationErrorHIBatteryBody") : new StringsIds("RFXInstallationErrorHIBatteryBodySingle");
                                }
                                ShowGeneralError = true;

                                ShowError(headerInfo, imageName, title, description);
                            }
                            else
                            {
                                // When every flag in this chain passes but IsAllOk is still false,
                                // none of these branches runs and the header and error fields
                                // below are set to null.
                                if (IsMobileBatteryOK != true)
                                {
                                    headerInfo = new StringsIds("RFXInstallationErrorDeviceBatteryHeader");
                                    imageName = "checkpoint_power_mobile";
                                    title = new StringsIds("RFXInstallationErrorDeviceBatteryTitle");
                                    description = new StringsIds("RFXInstallationErrorDeviceBatteryBody");
                                    ShowGeneralError = true;

                                    ShowError(headerInfo, imageName, title, description);
                                }
                            }
                        }
                    }
                }

                // Always true at this point, because the IsAllOk case returned earlier.
                if (!IsAllOk)
                {
                    ShowRetryButton();
                }

                // Mirrors the chosen strings into the bindable header, icon and label models,
                // which are separate from the page elements rebuilt by ShowError.
                HeaderInformation.Message.Text = headerInfo;

                ErrorImage.IconName = imageName;
                ErrorHeader.Text = title;
                ErrorBody.Text = description;

            }
        }

        /// <summary>
        /// Replaces every page element with two empty spacers, the header, a centred image, the
        /// title and the body.
        /// </summary>
        private void ShowError(StringsIds headerInfo, string image, StringsIds title, StringsIds body)
        {
            this.pageElements.Reload(MessagePageElementViewModel.CreateHeaderMessageWithText(new StringsIds()),
                                     MessagePageElementViewModel.CreateHeaderMessageWithText(new StringsIds()),
                                     MessagePageElementViewModel.CreateHeaderWithText(headerInfo),
                                     ImagePageElementViewModel.CreateWithImage(image, default(GNColor?), ViewContentMode.Center),
                                     MessagePageElementViewModel.CreateDefaultCenteredWithText(title),
                                     MessagePageElementViewModel.CreateDefaultCenteredWithText(body)
                );
        }

        public void ClearErrorMessages()
        {
            this.ErrorImage.IconName = null;
            this.ErrorHeader.Text = null;
            this.ErrorBody.Text = null;
        }

        /// <summary>
        /// Removes the Retry button, keeping any cancel button, before starting a new pass. Refresh
        /// ignores the call if a pass is already running.
        /// </summary>
        private void Retry(PageViewModelBase obj)
        {
            this.ClearButtons();

            this.Refresh();
        }

        /// <summary>
        /// Removes existing non-cancel buttons first, so repeated error displays leave exactly one
        /// Retry button next to an optional cancel.
        /// </summary>
        private void ShowRetryButton()
        {
            this.ClearButtons();

            this.footer.AddButton(new ToolbarButtonViewModel
            {
                Click = new SimplePageButtonCommand(this.Retry, m => true),
                Label = new LabelViewModel
                {
                    Text = new StringsIds("RemoteOptimizationRFXInstallationRetryButtonText"),
                    FontStyle = SharedThemeManager.LightTheme.FontStyles.ToolbarItemActiveCenter
                }
            });
        }

        /// <summary>
        /// Iterates over a ToArray snapshot so removing buttons does not change the sequence being
        /// enumerated. Cancel-type buttons are always kept.
        /// </summary>
        private void ClearButtons(bool keepCancel = true)
        {
            foreach (var button in this.footer.ButtonList.Where(x => x.ButtonType != ToolbarButtonType.Cancel).ToArray())
            {
                this.footer.ButtonList.Remove(button);
            }
        }

        /// <summary>
        /// Maps a tri-state flag onto a radio button: null to Undefined, true to Selected, false to
        /// Unselected. It then redraws the error page, and does nothing when the model is null.
        /// </summary>
        private void SetState(bool? value, ReadyCheckRadioButtonViewModel model)
        {
            if (model == null)
            {
                return;
            }

            if (!value.HasValue)
            {
                model.State = RadioButtonElementViewModel.RadioButtonState.Undefined;
            }
            else
            {
                model.State = value.GetValueOrDefault() ?
                    RadioButtonElementViewModel.RadioButtonState.Selected : RadioButtonElementViewModel.RadioButtonState.Unselected;
            }

            this.OnOkStateChanged();
        }

        /// <summary>
        /// Only PoweredOn counts as Bluetooth available; any other state fails the check.
        /// </summary>
        private void UpdateBluetoothEnabledState(BLEState state)
        {
            if (this.hearingModel.DemoMode)
            {
                IsBluetoothOK = this.demoModeResults.IsBluetoothOK;
                return;
            }
            IsBluetoothOK = state == BLEState.PoweredOn;
        }

        /// <summary>
        /// With disconnects allowed, battery levels are not read. Each paired instrument, connected
        /// or not, is queried for firmware mode, and the first one found in firmware update mode
        /// fails the check and requests a reconnect. Without that allowance, a fully connected
        /// system passes unless any battery is low, and an incomplete connection fails and requests
        /// a reconnect.
        /// </summary>
        private async Task UpdateHearingAidChargedLevelState()
        {
            if (this.hearingModel.DemoMode)
            {
                IsHIBatteryOK = this.demoModeResults.IsHIBatteryOK;
                return;
            }

            if (AllowDisconnected)
            {
                var fwMgr = MvvmCross.Platform.Mvx.GetSingleton<IFirmwareUpdateManager>();
                foreach (IHearingInstrument hi in hearingModel.CurrentHearingSystem.GetPairedHearingInstruments().ToArray())
                {
                    var hiMode = await fwMgr.GetFirmwareUpdateHIModeAsync(hi.Info.HIID, true);
                    switch (hiMode)
                    {
                        case FirmwareUpdateManagerHIMode.Normal:
                        case FirmwareUpdateManagerHIMode.Unknown:
                            break;
                        case FirmwareUpdateManagerHIMode.InFirmwareUpdate:
                            logger.Warn("Did not find {0} hi", hi.Side);
                            IsHIBatteryOK = false;
                            IsReconnectNeeded = true;
                            // The dialog ends by calling Refresh again unless cancelled, so
                            // auto-showing it turns a failed check into a retry loop that the user
                            // can leave from the third prompt on.
                            if (AutoShowReconnectDialog)
                            {
                                AskUserToReconnectHIs();
                            }
                            return;

                    }
                }
                // Reached only when no paired instrument reported firmware update mode, including
                // when none are paired.
                IsHIBatteryOK = true;
            }
            else
            {
                if (hearingModel.CurrentHearingSystem.HearingSystemFullyConnected())
                {
                    bool anyIsLow = hearingModel.CurrentHearingSystem.AnyLowBatteries();
                    IsHIBatteryOK = !anyIsLow;
                }
                else
                {
                    IsReconnectNeeded = true;
                    IsHIBatteryOK = false;
                    if (AutoShowReconnectDialog)
                    {
                        AskUserToReconnectHIs();
                    }
                }
            }
        }

        /// <summary>
        /// Each call counts as one reconnect prompt. Cancel is offered once the count reaches
        /// ReconnectCancelAvailableCount, so from the third prompt on. The earlier prompts show
        /// only Retry.
        /// </summary>
        public void AskUserToReconnectHIs(Action completion = null)
        {
            reconnectDialogCount++;

            bool abortReadyCheck = false;
            // Both buttons only record the choice in a captured flag; the dialog's close callback
            // acts on it after the dialog is dismissed.
            var btnCancel = new MvxCommand(() =>
            {
                abortReadyCheck = true;
            });
            var btnReconnect = new MvxCommand(() =>
            {
                abortReadyCheck = false;
            });

            var btns = new List<DialogButtonViewModel>();
            if (this.reconnectDialogCount >= ReconnectCancelAvailableCount)
            {
                btns.Add(DialogViewModelInitArguments.CreateDefaultButton(new StringsIds("CompatibilityButtonCancel"), btnCancel));
            }
            btns.Add(DialogViewModelInitArguments.CreateDefaultButton(new StringsIds("RemoteOptimizationRFXInstallationRetryButtonText"), btnReconnect));

            // The style is taken from the theme, set to bold and applied to the last button, which
            // is always Retry because it is added last.
            var style = SharedThemeManager.LightTheme.FontStyles.Button2;
            style.Weight = "Bold";
            btns[btns.Count - 1].Label.FontStyle = style;

            // Fewer than two paired instruments selects the single-instrument message; a count of
            // zero also gets the single wording.
            int count = this.hearingModel.CurrentHearingSystem.GetPairedHearingInstruments().Count;
            DialogViewModel.ShowDialog(new StringsIds("HelpConnectivityMissingTitle"), count < 2 ? new StringsIds("RemoteOptimizationRFXInstallationLabelNoConnectionToHISingle") : new StringsIds("RemoteOptimizationRFXInstallationLabelNoConnectionToHI"), btns, float.NaN, DialogPlacement.NotSet, null, false, async (dlg) =>
            {
                // Cancel invokes the cancellation handler only when one was given. Otherwise it
                // falls through to the retry path, so cancel with no handler behaves like Retry.
                if (abortReadyCheck && this.cancellationHandler != null)
                {
                    this.cancellationHandler.Invoke();
                }
                else if (!this.isDisposed)
                {
                    if (completion != null)
                    {
                        completion();
                    }
                    await Task.Delay(500);
                    Refresh();
                }
            }, true, GNOrientation.Horizontal, UITestIDs.DialogBoxHiReconnect);
        }

        /// <summary>
        /// Example: 20 percent while charging passes and 20 percent while discharging fails; 30
        /// percent with Unknown status fails, because an unknown status always fails whatever the
        /// level.
        /// </summary>
        private void UpdateMobileBatteryStatus(BatteryStatus status, int level)
        {
            if (this.hearingModel.DemoMode)
            {
                IsMobileBatteryOK = this.demoModeResults.IsMobileBatteryOK;
                return;
            }

            if (status != BatteryStatus.Unknown)
            {
                IsMobileBatteryOK = level >= ReadyCheckListViewModel.MinimumMobileDeviceBatteryLevel || status == BatteryStatus.Charging;
            }
            else
            {
                IsMobileBatteryOK = false;
            }
        }

        /// <summary>
        /// Checks only connected instruments, over a snapshot array; true as soon as one reports
        /// streaming.
        /// </summary>
        private bool IsStreamingAudio()
        {
            foreach (var hi in hearingModel.CurrentHearingSystem.GetConnectedHearingInstruments().ToArray())
            {
                if (hi.IsStreamingAudio) return true;
            }

            return false;
        }

        #region Dispose

        /// <summary>
        /// Suppressing finalization first means the finalizer will not run for an explicitly
        /// disposed instance.
        /// </summary>
        public void Dispose()
        {
            GC.SuppressFinalize(this);

            this.Dispose(true);
        }

        /// <summary>
        /// The disposed flag is set on both paths, so a pending reconnect dialog will not start
        /// another Refresh. Only the explicit path unsubscribes from the singletons and clears
        /// OkStateChanged listeners. Turning off AutoShowReconnectDialog keeps a running pass from
        /// opening a new dialog.
        /// </summary>
        protected void Dispose(bool disposing)
        {
            this.isDisposed = true;
            if (disposing)
            {
                if (this.bleManager != null)
                {
                    this.bleManager.OnStateChanged -= OnBLEStateChanged;
                    this.bleManager = null;
                }

                if (this.batteryStatusService != null)
                {
                    this.batteryStatusService.BatteryChanged -= BatteryStatusService_BatteryChanged;

                    this.batteryStatusService = null;
                }

                this.OkStateChanged = null;
                this.AutoShowReconnectDialog = false;
            }
        }

        /// <summary>
        /// Runs only when Dispose was never called; it marks the instance disposed without touching
        /// the event subscriptions.
        /// </summary>
        ~ReadyCheckListViewModel()
        {
            this.Dispose(false);
        }

        #endregion
    }
}
