/*
 * Base view model for entry flow pages: it builds the shared wizard header, footer, status label
 * and cancel/reboot buttons, then wires BLE and connection manager events to virtual hooks that
 * subclasses override. Init runs InnerInitAsync, which takes the state machine from the parameter
 * cache, resolves the BLE manager, pairing cache and connection manager, attaches handlers, and
 * replays the current discover and trusted bond state so a page reflects it at once. Toolbar
 * buttons built by CreateButton pass their event first to OnEvent and then to the state machine,
 * when one is set. Discovery attempts go through CanTriggerDiscoverAttempt, which also refreshes
 * the Bluetooth status text. TearDown detaches the handlers.
 */
using Common;
using Common.Logging;
using Gandalf.Classes;
using Gandalf.ConnectionProgress;
using Gandalf.Extensions;
using Gandalf.Services;
using Gandalf.StateMachine;
using Gandalf.ViewModels.Common;
using Gandalf.ViewModels.Common.Factories;
using Gandalf.ViewModels.Common.Pages;
using Gandalf.ViewModels.EntryFlow.Elements;
using Gandalf.ViewModels.EntryFlow.StateMachine;
using Model;
using Model.Extensions;
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform;
using Persistence;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;

namespace Gandalf.ViewModels.EntryFlow
{
    public class EntryFlowViewModel : StateMachineViewModel, ICloseable
    {
        private static readonly ILogger logger = LogProvider.LogManager.GetLogger<EntryFlowViewModel>();
        private ToolbarButtonViewModel _retryButtonViewModel;
        /// <summary>
        /// Created once in the constructor and shared between WizardStatus.ButtonList and Buttons,
        /// so Contains and Remove calls on either list work by reference.
        /// </summary>
        private readonly ToolbarButtonViewModel _cancelButtonViewModel;
        private GNColor _boxBackgroundColor;
        private GNColor _labelBackgroundColor;
        private GNColor _labelLineBackgroundColor;
        private LabelViewModel _titleLabelModel;
        private LabelViewModel _descriptionLabelModel;
        private WizardStatusViewModel _wizardStatus;

        /// <summary>
        /// Set by InnerInitAsync from the singleton, then used to look up the state machine by
        /// parameter id.
        /// </summary>
        protected ParameterCache ParameterCache;
        /// <summary>
        /// Holds the left and right pairing items whose device UUIDs TriggerDiscoverAttempt passes
        /// to the connection manager.
        /// </summary>
        protected BlePairingCache BlePairingCache;

        protected BLE.IBLEManager BleManager { get; private set; }

        public MvxCommand ShowRebootCommand { get; private set; }
        public ButtonViewModel RebootButton { get; private set; }
        /// <summary>
        /// Bound as the footer's ButtonList, so adding or removing retry and cancel buttons here
        /// changes the footer directly.
        /// </summary>
        public ObservableCollection<ToolbarButtonViewModel> Buttons { get; } = new ObservableCollection<ToolbarButtonViewModel>();

        public EntryFlowViewModel()
        {
            // Set default values
            WizardStatus = WizardStatusViewModelFactory.Create(4, "progress_1", showProgressBar: true);
            WizardStatus.Title = new LabelViewModel
            {
                FontStyle = SharedThemeManager.LightTheme.FontStyles.Title,
                Text = new StringsIds()
            };

            Footer = new FooterViewModel
            {
                FillColor = SharedThemeManager.LightTheme.PageStyle.FillColor,
                BorderColor = SharedThemeManager.LightTheme.PageStyle.BorderColor,
                ButtonList = Buttons
            };

            StatusLabel = new AlertLabelViewModel
            {
                Text = new StringsIds(),
                FontStyle = SharedThemeManager.LightTheme.FontStyles.Title,
                ShowAlertView = false,
                AnimatedAlertViewModel = new AnimatedAlertViewModel()
            };

            _cancelButtonViewModel = CreateCancelButton();

            // These setters raise property changes, although nothing is bound to this instance yet
            // during construction.
            LabelBackgroundColor = SharedThemeManager.LightTheme.Background3;
            LabelLineBackgroundColor = SharedThemeManager.LightTheme.Alert;
            BoxBackgroundColor = SharedThemeManager.LightTheme.BackgroundDialog;

            ShowRebootCommand = new MvxCommand(() => NavigationHelper.ShowViewModel<EntryFlowRebootVideoOptionsViewModel>());

            RebootButton = ButtonViewModelFactory.CreateButton("icon_status_default_s", new StringsIds("GCWelcomeIOSButtonText"), ShowRebootCommand, ColorStyles.Light);
            RebootButton.ShowBorder = true;
            var labelFontStyle = SharedThemeManager.LightTheme.FontStyles.Button1;
            labelFontStyle.TextColor = SharedThemeManager.LightTheme.Brand;
            // The reboot button's label uses the Button1 font style, with its text colour changed
            // to the brand colour.
            RebootButton.Label.FontStyle = labelFontStyle;
        }

        public GNColor BoxBackgroundColor
        {
            get { return _boxBackgroundColor; }
            set
            {
                _boxBackgroundColor = value;
                RaisePropertyChanged(() => BoxBackgroundColor);
            }
        }

        public GNColor LabelBackgroundColor
        {
            get { return _labelBackgroundColor; }
            set
            {
                _labelBackgroundColor = value;
                RaisePropertyChanged(() => LabelBackgroundColor);
            }
        }

        public GNColor LabelLineBackgroundColor
        {
            get { return _labelLineBackgroundColor; }
            set
            {
                _labelLineBackgroundColor = value;
                RaisePropertyChanged(() => LabelLineBackgroundColor);
            }
        }

        /// <summary>
        /// Each read returns a new indeterminate spinner icon rather than a cached instance.
        /// </summary>
        public IconViewModel SpinnerIcon => new IconViewModel
        {
            IconName = "spinner_medium",
            NormalColor = SharedThemeManager.LightTheme.Brand,
            IsIndeterminate = true
        };

        public LabelViewModel TitleLabelModel
        {
            get { return _titleLabelModel; }
            set { SetProperty(ref _titleLabelModel, value); }
        }

        public LabelViewModel DescriptionLabelModel
        {
            get { return _descriptionLabelModel; }
            protected set { SetProperty(ref _descriptionLabelModel, value); }
        }

        protected StringsIds HeaderTitle
        {
            get { return WizardStatus.Title.Text; }
            set
            {
                // value must not be null, because Equals is called on it; setting an equal title
                // raises no change.
                if (!value.Equals(WizardStatus.Title.Text))
                {
                    WizardStatus.Title.Text = value;
                    // The change is raised for WizardStatus because the title is nested inside it,
                    // so views bound to the wizard status refresh the header.
                    RaisePropertyChanged(() => WizardStatus);
                }
            }
        }

        public AlertLabelViewModel StatusLabel { get; }

        public WizardStatusViewModel WizardStatus
        {
            get { return _wizardStatus; }
            set { SetProperty(ref _wizardStatus, value); }
        }

        public FooterViewModel Footer { get; protected set; }
        public EntryFlowStateMachine StateMachine { get; private set; }

        protected IConnectionManager ConnectionManager { get; private set; }

        /// <summary>
        /// Gets or sets the background color of the host page
        /// </summary>
        public GNColor PageBackgroundColor { get; set; }

        protected bool KeepCancelButtonVisible { get; set; }

        /// <summary>
        /// Because the method is async void, the caller resumes at the first await, and
        /// PageBackgroundColor is set only after InnerInitAsync finishes. Setting it raises no
        /// property change.
        /// </summary>
        public virtual async void Init(string parameterId)
        {
            await InnerInitAsync(parameterId);
            this.PageBackgroundColor = SharedThemeManager.LightTheme.PageStyle.PageBackgroundColor;
        }

        public override void Cleanup()
        {
        }

        /// <summary>
        /// DetachEventHandlers relies on ConnectionManager and BleManager having been set by
        /// InnerInitAsync.
        /// </summary>
        public override void TearDown()
        {
            DetachEventHandlers();
        }

        /// <summary>
        /// When discovery is allowed, the attempt is triggered with retry set to false. In every
        /// case CanTriggerDiscoverAttempt refreshes the Bluetooth status text.
        /// </summary>
        public virtual void Refresh()
        {
            if (CanTriggerDiscoverAttempt())
            {
                TriggerDiscoverAttempt();
            }
        }

        /// <summary>
        /// Clears every pairing item, so a later TriggerDiscoverAttempt finds no left or right UUID
        /// and returns early unless the configuration enables UsePairedDevicesForDiscovery.
        /// </summary>
        public void ResetHIsInMFIConnect()
        {
            BlePairingCache.Items.Clear();
        }

        protected virtual void OnBleManagerStateChanged(BLE.BLEState state)
        {
        }

        protected virtual void AttachEventHandlers()
        {
            ConnectionManager.DiscoverStateChanged += ConnectionManager_DiscoverStateChanged;
            ConnectionManager.TrustedBondPhaseChanged += ConnectionManager_TrustedBondPhaseChanged;
            ConnectionManager.DiscoverProgressChanged += ConnectionManager_DiscoverProgressChanged;
            BleManager.OnStateChanged += BleManager_OnStateChanged;
            // StateMachine stays null when the cached parameter was not an EntryFlowStateMachine,
            // and AppStateChanged is only subscribed when it is set.
            if (StateMachine != null)
            {
                StateMachine.AppStateChanged += StateMachine_AppStateChanged;
            }
        }

        protected virtual void DetachEventHandlers()
        {
            ConnectionManager.DiscoverStateChanged -= ConnectionManager_DiscoverStateChanged;
            ConnectionManager.TrustedBondPhaseChanged -= ConnectionManager_TrustedBondPhaseChanged;
            ConnectionManager.DiscoverProgressChanged -= ConnectionManager_DiscoverProgressChanged;
            if (StateMachine != null)
            {
                StateMachine.AppStateChanged -= StateMachine_AppStateChanged;
            }
            BleManager.OnStateChanged -= BleManager_OnStateChanged;
        }

        private void ConnectionManager_DiscoverProgressChanged(double discoverProgress)
        {
            HandleDiscoverProgressChanged(discoverProgress);
        }

        private void ConnectionManager_TrustedBondRequired()
        {
        }

        /// <summary>
        /// Only the idle status is forwarded to subclasses, and discoverState is not passed on.
        /// </summary>
        private void ConnectionManager_DiscoverStateChanged(ConnectionManagerDiscoverState discoverState, ConnectionManagerDiscoverIdleStatus discoverIdleStatus)
        {
            HandleIdleDiscoverState(discoverIdleStatus);
        }

        private void ConnectionManager_TrustedBondPhaseChanged(ConnectionManagerTrustedBondPhase trustedbondphase)
        {
            HandleTrustedBondPhaseChanged(trustedbondphase);
        }

        protected virtual void HandleIdleDiscoverState(ConnectionManagerDiscoverIdleStatus discoverIdleStatus)
        {
        }

        protected virtual void HandleTrustedBondPhaseChanged(ConnectionManagerTrustedBondPhase trustedbondphase)
        {
        }

        protected virtual void HandleDiscoverProgressChanged(double discoverProgress)
        {
        }

        protected virtual void StateMachine_AppStateChanged(object sender, bool hasResumed)
        {
        }

        /// <summary>
        /// Steps run in order: state machine lookup, service resolution, handler attachment, header
        /// and footer setup, Bluetooth message, retry button creation, then a replay of the current
        /// connection state before OnInit.
        /// </summary>
        private async Task InnerInitAsync(string parameterId)
        {
            ParameterCache = await Singleton.Get<ParameterCache>();
            object parameter = ParameterCache.fetchParameter(parameterId);
            // With no cached parameter, the entry flow manager decides whether this page should
            // start a flow, and launches one from FlowStateEnum.Start if so.
            if (parameter == null)
            {
                IEntryFlowManager entryFlowManager = Singleton.Get<IEntryFlowManager>().Result;
                if (entryFlowManager.ShouldStartEntryFlow(this))
                {
                    entryFlowManager.LaunchEntryFlow(FlowStateEnum.Start, false);
                }
            }
            else
            {
                // A parameter of any other type is ignored, which also leaves StateMachine null;
                // button commands and the demo dialog then pass no event on to a state machine.
                var machine = parameter as EntryFlowStateMachine;
                if (machine != null)
                {
                    StateMachine = machine;
                }
            }

            BleManager = await Singleton.Get<BLE.IBLEManager>();

            BlePairingCache = Mvx.Resolve<BlePairingCache>();

            ConnectionManager = await Singleton.Get<IConnectionManager>();

            // Handlers are attached only after BleManager and ConnectionManager are resolved,
            // since AttachEventHandlers reads both.
            AttachEventHandlers();

            SetupHeaderAndFooter();
            ShowBluetoothMessage();

            // The retry button is created before the replay below, so subclass handlers that show
            // it have an instance to add.
            _retryButtonViewModel = CreateRetryButton(Alignment.Center);
            // Calling the handlers directly with the current state lets subclasses set up their UI
            // without waiting for the next change event.
            ConnectionManager_DiscoverStateChanged(ConnectionManager.DiscoverState, ConnectionManager.DiscoverIdleStatus);
            ConnectionManager_TrustedBondPhaseChanged(ConnectionManager.TrustedBondPhase);
            OnInit();
        }

        /// <summary>
        /// The Bluetooth message is refreshed first, so the status text is current before a
        /// discovery attempt or the subclass hook runs.
        /// </summary>
        protected void BleManager_OnStateChanged(BLE.BLEState state)
        {
            ShowBluetoothMessage();

            if (state == BLE.BLEState.On)
            {
                OnBleSwitchToOn(state);
            }

            OnBleManagerStateChanged(state);
        }

        private void OnBleSwitchToOn(BLE.BLEState state)
        {
            // The comparison is on exact runtime types, so subclasses of these three pages still
            // trigger discovery when Bluetooth turns on.
            if (this.GetType() != typeof(EntryFlowTrackingUserDetails)
             && this.GetType() != typeof(EntryFlowWelcomeViewModel)
             && this.GetType() != typeof(PairingFlowScanOverviewViewModel))
            {
                // A true argument marks the attempt as a retry for
                // ConnectionManager.TriggerDiscoveryAttempt.
                TriggerDiscoverAttempt(true);
            }
        }

        protected void UpdateStatusText(StringsIds statusText)
        {
            // A null status is replaced by an empty StringsIds. The alert view and the cancel
            // button are shown only when the text is non-empty; for example, a Bluetooth-off
            // message shows both, and an empty status hides both unless KeepCancelButtonVisible is
            // set.
            StatusLabel.Text = statusText ?? new StringsIds();
            StatusLabel.ShowAlertView = !string.IsNullOrEmpty(statusText?.Text);
            ConfigureCancelButton(!string.IsNullOrEmpty(statusText?.Text));
            RaisePropertyChanged(() => StatusLabel);

            logger.Debug("Entry flow status: {0}", statusText);
            // Every status update hides the reboot video guide, so
            // SetRebootVideoGuideButtonVisible must be called again after a status change.
            RebootVideoGuideVisible = false;
        }

        private bool _rebootVideoGuideVisible;
        public bool RebootVideoGuideVisible
        {
            get { return _rebootVideoGuideVisible; }
            private set { SetProperty(ref _rebootVideoGuideVisible, value); }
        }
        /// <summary>
        /// The guide is shown only while no alert is visible, so a status message takes priority
        /// over it.
        /// </summary>
        protected void SetRebootVideoGuideButtonVisible()
        {
            if (StatusLabel.ShowAlertView)
            {
                return;
            }

            RebootVideoGuideVisible = true;
        }

        protected virtual void SetupHeaderAndFooter()
        {
        }

        public virtual void Close()
        {
            Close(this);
        }

        /// <summary>
        /// Calling with the default false removes the retry button, and the Contains check stops it
        /// from being added twice.
        /// </summary>
        protected void ConfigureRetryButton(bool show = false)
        {
            if (show)
            {
                if (!Buttons.Contains(_retryButtonViewModel))
                {
                    Buttons.Add(_retryButtonViewModel);
                }
            }
            else
            {
                Buttons.Remove(_retryButtonViewModel);
            }
        }

        /// <summary>
        /// The cancel button is added to both the wizard list and the footer list only when the
        /// wizard list lacks it, and hiding removes it from both lists.
        /// </summary>
        protected void ConfigureCancelButton(bool show = false)
        {
            // When KeepCancelButtonVisible is set, the button stays shown even for show == false,
            // such as after an empty status update.
            if (show || KeepCancelButtonVisible)
            {
                if (!WizardStatus.ButtonList.Contains(_cancelButtonViewModel))
                {
                    WizardStatus.ButtonList.Add(_cancelButtonViewModel);
                    Buttons.Add(_cancelButtonViewModel);
                }
            }
            else
            {
                WizardStatus.ButtonList.Remove(_cancelButtonViewModel);
                Buttons.Remove(_cancelButtonViewModel);
            }
        }

        #region Buttons

        protected ToolbarButtonViewModel CreateNextButton(Alignment aligment)
        {
            // This is the only creator that passes withArrow as true; with Alignment.Right the
            // icon is "icon_arrow_right_circle_s", and with Alignment.Left it is
            // "icon_arrow_left_circle_s".
            return CreateButton(EntryFlowEventEnum.Next, new StringsIds("EntryflowButtonNext"), aligment, true);
        }

        protected virtual ToolbarButtonViewModel CreateRetryButton(Alignment alignment, Func<bool> canExecute = null)
        {
            return CreateButton(EntryFlowEventEnum.Retry, new StringsIds("EntryflowButtonRetry"), alignment, false, canExecute);
        }

        protected ToolbarButtonViewModel CreateEnableDemoButton(Alignment aligment)
        {
            // Demo, end-flow and open buttons all send FlowEventEnum.Terminate, while Next and
            // Continue send EntryFlowEventEnum.Next.
            return CreateButton(FlowEventEnum.Terminate, new StringsIds("EntryflowButtonDemo"), aligment, false);
        }

        protected ToolbarButtonViewModel CreateEndEntryFlowButton(Alignment aligment)
        {
            return CreateButton(FlowEventEnum.Terminate, new StringsIds("EntryflowButtonContinue"), aligment, false);
        }

        protected ToolbarButtonViewModel CreateContinueButton(Alignment aligment)
        {
            return CreateButton(EntryFlowEventEnum.Next, new StringsIds("EntryflowButtonContinue"), aligment, false);
        }

        protected ToolbarButtonViewModel CreateOpenButton(Alignment aligment, StringsIds text, Func<bool> canExecute = null, Action action = null)
        {
            return CreateButton(FlowEventEnum.Terminate, text, aligment, false, canExecute, action);
        }

        protected ToolbarButtonViewModel CreateButton(FlowEventEnum evnt, StringsIds text, Alignment aligment, bool withArrow, Func<bool> canExecute = null, Action action = null)
        {
            // On click, the optional action runs first, then this page's OnEvent hook, and then
            // the state machine, if one is set, receives the same event.
            var command = new ToolbarButtonCommand<EntryFlowViewModel>(this, model =>
            {
                action?.Invoke();
                OnEvent(evnt);
                StateMachine?.OnEvent(evnt, this);
            }, model => canExecute == null || canExecute());
            // Buttons without an arrow get an empty icon name.
            string icon = string.Empty;
            if (withArrow)
            {
                icon = aligment == Alignment.Left ? "icon_arrow_left_circle_s" : "icon_arrow_right_circle_s";
            }

            var model = ButtonViewModelFactory.CreateToolbarButton(icon, text, command, ColorStyles.Light);
            model.TrailingIconPosition = true;
            model.HorizontalAlignment = aligment;
            return model;
        }

        #endregion Buttons

        protected virtual void ShowBluetoothMessage()
        {
            var status = new StringsIds();
            if (BleManager.State.IsOffOrUnauthorized())
            {
                status = new StringsIds("GCGCErrorMsgBluetoothOff");
            }

            UpdateStatusText(status);
        }

        /// <summary>
        /// The can-trigger check is repeated here because a caller such as OnBleSwitchToOn calls
        /// this method directly. Any visible retry button is removed before the attempt.
        /// </summary>
        protected virtual async void TriggerDiscoverAttempt(bool retryDiscoverAttempt = false)
        {
            if (!CanTriggerDiscoverAttempt())
            {
                return;
            }

            ConfigureRetryButton();

            BlePairingCacheItem leftSide = BlePairingCache.Items.FirstOrDefault(p => p.Side == ConnectionSide.Left);
            BlePairingCacheItem rightSide = BlePairingCache.Items.FirstOrDefault(p => p.Side == ConnectionSide.Right);
            // Without a cached left or right device, discovery proceeds only when the connection
            // manager configuration allows paired devices to be used; the missing UUIDs are then
            // passed as null.
            if (leftSide == null && rightSide == null && !Mvx.GetSingleton<IConnectionManagerConfiguration>().UsePairedDevicesForDiscovery)
            {
                return;
            }

            // The attempt is triggered after a 100 ms delay, and because the method is async void,
            // callers do not wait for it.
            await Task.Delay(100);
            ConnectionManager.TriggerDiscoveryAttempt(retryDiscoverAttempt, leftSide?.DeviceUuid, rightSide?.DeviceUuid);
        }

        /// <summary>
        /// Calling this method also updates the Bluetooth status text and cancel button through
        /// ShowBluetoothMessage, so it is not free of side effects.
        /// </summary>
        protected bool CanTriggerDiscoverAttempt()
        {
            ShowBluetoothMessage();

            var persistenceManager = Singleton.Get<IPersistenceManager>().Result;
            // No need to trigger if we have completed the Entry Flow
            if (persistenceManager.EntryFlowCompleted())
            {
                return false;
            }

            // We cannot trigger a discover attempt as long as the BleManager State is not on or the ConnectionManager is already doing an attempt
            return (BleManager.State == BLE.BLEState.On) && (!ConnectionManager.OngoingDiscovery());
        }

        /// <summary>
        /// Hook called by every toolbar button made by CreateButton, before the state machine
        /// receives the event.
        /// </summary>
        internal virtual void OnEvent(FlowEventEnum evnt)
        {
        }

        private ToolbarButtonViewModel CreateCancelButton()
        {
            // The cancel button always opens the demo confirmation dialog; the click passes no
            // event on to OnEvent or the state machine.
            var command = new SimplePageButtonCommand(m =>
            {
                SetUserDialog();
            }, m => true);

            var closeIcon = new IconViewModel()
            {
                IconName = "icon_close_m",
                NormalColor = SharedThemeManager.LightTheme.Element
            };

            return new ToolbarButtonViewModel()
            {
                ButtonType = ToolbarButtonType.Cancel,
                Click = command,
                HorizontalAlignment = Alignment.Right,
                Label = null,
                Icon = closeIcon,
                IconHorizontalAlignment = Alignment.Left
            };
        }

        protected void SetUserDialog()
        {
            // The flag starts at true, so closing the dialog without the confirming button leaves
            // the flow unchanged.
            bool stay = true;

            var stayCommand = new MvxCommand(() =>
                {
                    stay = true;
                });
            var goCommand = new MvxCommand(() =>
                {
                    stay = false;
                });

            Action<DialogViewModel> completeAction = (dlg) =>
            {
                // The Demo event is sent only after the second button's command has set stay to
                // false, and only when a state machine is present.
                if (!stay)
                {
                    StateMachine?.OnEvent(EntryFlowEventEnum.Demo, this);
                }
            };

            var buttons = new List<DialogButtonViewModel>
            {
                DialogViewModelInitArguments.CreateDefaultButton(new StringsIds("CompatibilityButtonCancel"), stayCommand, true),
                DialogViewModelInitArguments.CreateDefaultButton(new StringsIds("NudgingIntro1YesButton"), goCommand, true)
            };

            DialogViewModel.ShowDialog(new StringsIds("GCConnecting5TitleDemo"),
                                       new StringsIds("GCConnecting5BodyDemo"),
                                       buttons,
                                       float.NaN,
                                       DialogPlacement.NotSet,
                                       uitestid: UITestIDs.DialogBoxDemoMode,
                                       completionHandler: completeAction);
        }
    }
}
