/*
 * Drives the checklist screen at the start of the entry flow. Three radio-button rows show whether
 * Bluetooth is powered on, whether the phone battery is adequate and whether the hearing
 * instruments report an OK battery level. Init resolves the BLE manager and the battery service,
 * then subscribes to their change events and to each row's PropertyChanged; Cleanup removes those
 * subscriptions. Refresh works out all three row states and rebuilds the footer buttons. Any later
 * change to a row's State rebuilds the buttons again, offering Next only when every row is
 * Selected and discovery reports no error, or Demo and Retry once something has failed.
 */
using MvvmCross.Platform;
using CyveZo.XPlatform.Logging;
using System;
using System.Threading.Tasks;
using BLE;
using Gandalf.Services;
using Gandalf.Classes;
using Gandalf.ViewModels.EntryFlow.Elements;
using MvvmCross.Core.ViewModels;
using Gandalf.ViewModels.Common;
using Model;
using Common;
using BLE.HI;

namespace Gandalf.ViewModels.EntryFlow
{
    public class EntryFlowPrepareViewModel : EntryFlowProgressBaseViewModel
    {
        private RadioButtonElementViewModel bluetoothEnabledViewModel;
        private RadioButtonElementViewModel hearingInstrumentsViewModel;
        private RadioButtonElementViewModel mobileChargeStatusViewModel;

        private IBLEManager bleManager;
        private IBatteryStatusService batteryStatusService;


        /// <summary>
        /// Creates the three row models before anything subscribes to them. AttachEventHandlers
        /// hooks these same instances, so replacing one through its private setter after Init would
        /// leave the new instance without the State handler.
        /// </summary>
        public EntryFlowPrepareViewModel()
        {
            BluetoothEnabledViewModel = new RadioButtonElementViewModel();
            HearingInstrumentsViewModel = new RadioButtonElementViewModel();
            MobileChargeStatusViewModel = new RadioButtonElementViewModel();
            SetupHeaderAndFooter();
        }

        #region View Models

        /// <summary>
        /// Each label getter builds a new LabelViewModel on every read, so bindings get a fresh
        /// instance each time. Only the title and the checklist title are upper-cased.
        /// </summary>
        public LabelViewModel TitleLabelModel
        {
            get { return new LabelViewModel() { Text = new StringsIds("EntryflowPrepareTitle").ToUpper(), FontStyle = SharedThemeManager.LightTheme.FontStyles.BodyLeft }; }
        }

        public LabelViewModel GreetingLabelModel
        {
            get { return new LabelViewModel() { Text = new StringsIds("EntryflowPrepareGreeting"), FontStyle = SharedThemeManager.LightTheme.FontStyles.BodyLeft }; }
        }

        public LabelViewModel CheckListTitleLabelModel
        {
            get { return new LabelViewModel() { Text = new StringsIds("EntryflowPrepareChecklistTitle").ToUpper(), FontStyle = SharedThemeManager.LightTheme.FontStyles.BodyLeft }; }
        }

        public LabelViewModel CheckListItem1LabelModel
        {
            get { return new LabelViewModel() { Text = new StringsIds("EntryflowPrepareChecklistItem1"), FontStyle = SharedThemeManager.LightTheme.FontStyles.BodyLeft }; }
        }

        public LabelViewModel CheckListItem2LabelModel
        {
            get { return new LabelViewModel() { Text = new StringsIds("EntryflowPrepareChecklistItem2"), FontStyle = SharedThemeManager.LightTheme.FontStyles.BodyLeft }; }
        }

        public LabelViewModel CheckListItem3LabelModel
        {
            get { return new LabelViewModel() { Text = new StringsIds("EntryflowPrepareChecklistItem3"), FontStyle = SharedThemeManager.LightTheme.FontStyles.BodyLeft }; }
        }
        
        public RadioButtonElementViewModel BluetoothEnabledViewModel
        {
            get 
            { 
                return bluetoothEnabledViewModel;
            }

            private set
            {
                bluetoothEnabledViewModel = value;
                RaisePropertyChanged(() => BluetoothEnabledViewModel);
            }
        }

        public RadioButtonElementViewModel HearingInstrumentsViewModel
        {
            get 
            { 
                return hearingInstrumentsViewModel;
            }

            private set
            {
                hearingInstrumentsViewModel = value;
                RaisePropertyChanged(() => HearingInstrumentsViewModel);
            }
        }

        public RadioButtonElementViewModel MobileChargeStatusViewModel
        {
            get 
            { 
                return mobileChargeStatusViewModel; 
            }

            private set
            {
                mobileChargeStatusViewModel = value;
                RaisePropertyChanged(() => MobileChargeStatusViewModel);
            }
        }
        #endregion

        /// <summary>
        /// async void: the base Init runs at once, but the method returns to its caller at the
        /// await. The services and the event subscriptions are in place only after the singleton
        /// lookup completes.
        /// </summary>
        public override async void Init(string parameterId)
        {
            base.Init(parameterId);
            bleManager = await global::Common.Singleton.Get<IBLEManager>();
            batteryStatusService = Mvx.GetSingleton<IBatteryStatusService>();
            AttachEventHandlers();
        }

        public override void Start()
        {
            base.Start();
            Refresh();
        }

        /// <summary>
        /// Only detaches handlers. RootStateMachine.OnEvent calls Cleanup on the source model after
        /// each event it handles.
        /// </summary>
        public override void Cleanup()
        {
            DetachEventHandlers();
        }

        /// <summary>
        /// Runs the three updates in sequence. The Bluetooth and phone-battery updates each wait
        /// 1000 ms, so the rows settle about two seconds after the call. batteryStatusService is
        /// read directly here, so Init must have resolved it first. DimConnectionLines is raised
        /// both before and after, so the view reads it again once the row states are final.
        /// </summary>
        public override async void Refresh()
        {
            RaisePropertyChanged(() => DimConnectionLines);
            await UpdateBluetoothEnabledState();
            await UpdatePhoneBatteryStatus(batteryStatusService.Status, batteryStatusService.RemainingChargePercent);
            UpdateHearingAidChargedLevelState();
            ConfigureButtons();
			RaisePropertyChanged(() => DimConnectionLines);
        }

        /// <summary>
        /// Puts every row back to Undefined and resets the connection view model, returning the
        /// checklist to its not-yet-checked state.
        /// </summary>
        public void Clear()
        {
            BluetoothEnabledViewModel.State = RadioButtonElementViewModel.RadioButtonState.Undefined;
            HearingInstrumentsViewModel.State = RadioButtonElementViewModel.RadioButtonState.Undefined;
            MobileChargeStatusViewModel.State = RadioButtonElementViewModel.RadioButtonState.Undefined;
            ConnectionViewModel.ResetState();
        }

        #region Setups
        protected override void SetupHeaderAndFooter()
        {
            HeaderTitle = new StringsIds("EntryflowNavigationBarTitle");
            // Marks this screen as wizard step 0; the reboot screen uses step 1.
            WizardStatus.CurrentStep = 0;
        }
        #endregion
        
        /// <summary>
        /// Dims the connection lines while any row's image is indeterminate. The non-short-circuit
        /// | evaluates all three operands, which here only read properties.
        /// </summary>
        protected override bool ConfigureDimConnectionLines()
        {
            return BluetoothEnabledViewModel.RadioButtonImageModel.IsIndeterminate
            | MobileChargeStatusViewModel.RadioButtonImageModel.IsIndeterminate
            | HearingInstrumentsViewModel.RadioButtonImageModel.IsIndeterminate;
        }

        #region Event Handlers
        /// <summary>
        /// Must stay paired with DetachEventHandlers, which Cleanup calls. Each subscription to the
        /// singleton BLE manager and battery service keeps this view model reachable until it is
        /// removed.
        /// </summary>
        private void AttachEventHandlers()
        {
            BluetoothEnabledViewModel.PropertyChanged += ViewModelStateChangedEventHandler;
            HearingInstrumentsViewModel.PropertyChanged += ViewModelStateChangedEventHandler;
            MobileChargeStatusViewModel.PropertyChanged += ViewModelStateChangedEventHandler;

            bleManager.OnStateChanged += OnBLEStateChanged;
            batteryStatusService.BatteryChanged += OnBatteryStatusServiceBatteryChanged;
        }

        private void DetachEventHandlers()
        {
            BluetoothEnabledViewModel.PropertyChanged -= ViewModelStateChangedEventHandler;
            HearingInstrumentsViewModel.PropertyChanged -= ViewModelStateChangedEventHandler;
            MobileChargeStatusViewModel.PropertyChanged -= ViewModelStateChangedEventHandler;

            bleManager.OnStateChanged -= OnBLEStateChanged;
            batteryStatusService.BatteryChanged -= OnBatteryStatusServiceBatteryChanged;
        }
        #endregion

        #region Callback methods
        /// <summary>
        /// Rereads the service's current status and percentage instead of using the event
        /// arguments.
        /// </summary>
        private async void OnBatteryStatusServiceBatteryChanged(object sender, EventArgs e)
        {
            await UpdatePhoneBatteryStatus(batteryStatusService.Status, batteryStatusService.RemainingChargePercent);
        }

        /// <summary>
        /// The BLEState argument is ignored; UpdateBluetoothEnabledState reads bleManager.State
        /// after its delay.
        /// </summary>
        private async void OnBLEStateChanged(BLEState state)
        {
            await UpdateBluetoothEnabledState();
        }

        /// <summary>
        /// Compares PropertyName with the literal "State", so other notifications from the rows do
        /// nothing. Renaming the row's State property would stop the button updates.
        /// </summary>
        private void ViewModelStateChangedEventHandler(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals("State"))
            {
                ConfigureButtons();
            }
        }
        #endregion Callback methods

        /// <summary>
        /// Clears and rebuilds the footer buttons. Example: system ready, all three rows Selected
        /// and idle status NONE gives only Next. Any Unselected row gives Demo on the left and
        /// Retry on the right. While a row is still Undefined and no error is reported, no button
        /// is shown.
        /// </summary>
        private void ConfigureButtons()
        {
            Buttons.Clear();

            if (HiSystemIsReady() && !HasHearingSystemFailed())
            {
                if (IsHearingSystemOk())
                {
                    Buttons.Add(CreateNextButton(Alignment.Right));
                }
            }
            else if (HasHearingSystemFailed())
            {
                Buttons.Add(CreateEnableDemoButton(Alignment.Left));
                Buttons.Add(CreateRetryButton(Alignment.Right));
            }
        }

        /// <summary>
        /// Failure means discovery reported an idle status other than NONE or
        /// BLE_RECEIVER_NOT_STARTED, or at least one row is Unselected. An Undefined row on its own
        /// is not a failure.
        /// </summary>
        private bool HasHearingSystemFailed()
        {
            return (ConnectionManager.DiscoverIdleStatus != ConnectionManagerDiscoverIdleStatus.BLE_RECEIVER_NOT_STARTED &&
                    ConnectionManager.DiscoverIdleStatus != ConnectionManagerDiscoverIdleStatus.NONE) ||
                    (BluetoothEnabledViewModel.State == RadioButtonElementViewModel.RadioButtonState.Unselected ||
                    MobileChargeStatusViewModel.State == RadioButtonElementViewModel.RadioButtonState.Unselected ||
                    HearingInstrumentsViewModel.State == RadioButtonElementViewModel.RadioButtonState.Unselected);
        }

        /// <summary>
        /// Needs an idle status of NONE or BLE_RECEIVER_NOT_STARTED and all three rows Selected.
        /// This is not the negation of HasHearingSystemFailed, because Undefined rows make both
        /// methods return false.
        /// </summary>
        private bool IsHearingSystemOk()
        {
            return (ConnectionManager.DiscoverIdleStatus == ConnectionManagerDiscoverIdleStatus.BLE_RECEIVER_NOT_STARTED ||
                    ConnectionManager.DiscoverIdleStatus == ConnectionManagerDiscoverIdleStatus.NONE) &&
                   (BluetoothEnabledViewModel.State == RadioButtonElementViewModel.RadioButtonState.Selected &&
                   MobileChargeStatusViewModel.State == RadioButtonElementViewModel.RadioButtonState.Selected &&
                   HearingInstrumentsViewModel.State == RadioButtonElementViewModel.RadioButtonState.Selected);
        }

        #region Update entry flow
        private async Task UpdateBluetoothEnabledState()
        {
            //Delaying to make sure IBLEManager has assigned it's state correctly.
            await Task.Delay(1000);
            // A null bleManager, as before Init has resolved it, is not equal to POWERED_ON, so
            // the row becomes Unselected. Every other BLE state also gives Unselected.
            BluetoothEnabledViewModel.State = bleManager?.State == BLEState.POWERED_ON ? RadioButtonElementViewModel.RadioButtonState.Selected : RadioButtonElementViewModel.RadioButtonState.Unselected;
        }

        private async Task UpdatePhoneBatteryStatus(Plugin.Battery.Abstractions.BatteryStatus status, float level)
        {
            // Delaying to make sure IBatteryStatusService has assigned it's status and reminaining charge correctly.
            await Task.Delay(1000);
            // An Unknown status fails the check. Otherwise the row passes at 25 percent or more,
            // or while charging at any level. Example: 10 percent and Charging gives Selected; 24
            // percent and not charging gives Unselected.
            if (status == Plugin.Battery.Abstractions.BatteryStatus.Unknown)
            {
                MobileChargeStatusViewModel.State = RadioButtonElementViewModel.RadioButtonState.Unselected;
            }
            else
            {
                if (level >= 25 || status == Plugin.Battery.Abstractions.BatteryStatus.Charging)
                {
                    MobileChargeStatusViewModel.State = RadioButtonElementViewModel.RadioButtonState.Selected;
                }
                else
                {
                    MobileChargeStatusViewModel.State = RadioButtonElementViewModel.RadioButtonState.Unselected;
                }
            }
        }
        

        /// <summary>
        /// With the system ready and a known configuration, the row follows the descriptor's
        /// battery level: OK gives Selected, anything else gives Unselected. With an unknown
        /// configuration, a Pristine discovery status leaves the row Undefined and any other status
        /// fails it. When the system is not ready, the row stays Undefined while discovery is NONE
        /// or DISCOVERING, and is Unselected for every other discover state.
        /// </summary>
        private void UpdateHearingAidChargedLevelState()
        {
            if (HiSystemIsReady())
            {
                if (ConnectionManager.HearingSystemDescriptor.HearingSystemConfiguration != HearingSystemConfiguration.Unknown)
                {
                    if (ConnectionManager.HearingSystemDescriptor.BatteryLevel == HIPlatformBatteryLevel.OK)
                    {
                        HearingInstrumentsViewModel.State = RadioButtonElementViewModel.RadioButtonState.Selected;
                    }
                    else
                    {
                        HearingInstrumentsViewModel.State = RadioButtonElementViewModel.RadioButtonState.Unselected;
                    } 
                }
                else
                {
                    if (ConnectionManager.HearingSystemDescriptor.DiscoveredHearingSystemStatus == DiscoveredHearingSystemStatus.Pristine)
                    {
                        HearingInstrumentsViewModel.State = RadioButtonElementViewModel.RadioButtonState.Undefined;
                    }
                    else
                    {
                        HearingInstrumentsViewModel.State = RadioButtonElementViewModel.RadioButtonState.Unselected;
                    }
                }
            }
            else
            {
                if (ConnectionManager.DiscoverState == ConnectionManagerDiscoverState.NONE
                    || ConnectionManager.DiscoverState == ConnectionManagerDiscoverState.DISCOVERING)
                {
                    HearingInstrumentsViewModel.State = RadioButtonElementViewModel.RadioButtonState.Undefined;
                }
                else
                {
                    HearingInstrumentsViewModel.State = RadioButtonElementViewModel.RadioButtonState.Unselected;
                }
            }
        }
        #endregion Update entry flow

        #region Warning/Error Messages
        /// <summary>
        /// Shows a dialog built from the low-battery title and message ids, with one OK button and
        /// a UI-test id so tests can find it.
        /// </summary>
        private void DisplayInsufficientBatteryLevelMessage()
        {
            DialogButtonViewModel okButton = DialogViewModelInitArguments.CreateDefaultButton(new StringsIds("ConnectivityButtonOK"), null);
            DialogViewModel.ShowDialog(new StringsIds("EntryflowBatteriesAreLowAlertTitle"), new StringsIds("EntryflowBatteriesAreLowAlertMessage"), 
                                    new[] {okButton}, uitestid: UITestIDs.DialogBoxHiBatteriesLow);
        }
        #endregion
    }
}
