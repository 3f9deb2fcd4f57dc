/*
 * Drives the connecting step of the entry flow. It animates both device progress views, turns
 * connection-manager idle statuses into status text, buttons, retries or state-machine events, and
 * switches to a finished screen when discovery succeeds. The per-side states in
 * LeftHearingAidState and RightHearingAidState are merged into one system state, and that merged
 * state rebuilds the title and greeting labels. Each error idle result goes first through
 * ShowMessageForErrorCodes for its text and then through HandleRetryStrategyForErrorCodes for its
 * follow-up action. A completed trusted bond moves the flow on with an Auto event.
 */
using System;
using Gandalf.Classes;
using Gandalf.ConnectionProgress;
using Gandalf.ViewModels.Common;
using Gandalf.ViewModels.Common.Factories;
using Gandalf.ViewModels.EntryFlow.Elements;
using Gandalf.ViewModels.EntryFlow.StateMachine;
using BLE;
using Model;

namespace Gandalf.ViewModels.EntryFlow
{
    public class EntryFlowConnectingViewModel : EntryFlowProgressBaseViewModel
    {
        /// <summary>
        /// The first title is a centered, upper-cased connecting header; it is replaced when
        /// HearingAidSystemState changes or when ChangeToDoneState runs.
        /// </summary>
        public EntryFlowConnectingViewModel()
        {
            TitleLabelModel = new LabelViewModel()
            {
                Text = new StringsIds("GCConnecting5Header").ToUpper(),
                FontStyle = SharedThemeManager.LightTheme.FontStyles.BodyCentered
            };
        }
        #region EntryflowViewModel overriden methods

        /// <summary>
        /// Unlike the base OnInit, no device-status refresh runs here; it only switches on the
        /// progress display and the connection-line animation for both sides.
        /// </summary>
        protected override void OnInit()
        {
            ConnectionViewModel.DisplayProgress = true;
            ConnectionViewModel.LeftDeviceProgressViewModel.AnimatingConnectionLines = true;
            ConnectionViewModel.RightDeviceProgressViewModel.AnimatingConnectionLines = true;
        }

        protected override void HandleTrustedBondPhaseChanged(ConnectionManagerTrustedBondPhase trustedbondphase)
        {
            // Only the Completed phase matters; every other bond phase is ignored and the flow
            // stays on this step.
            if (trustedbondphase == ConnectionManagerTrustedBondPhase.Completed)
            {
                StateMachine.OnEvent(EntryFlowEventEnum.Auto, this);
            }
        }

        protected override void HandleIdleDiscoverState(ConnectionManagerDiscoverIdleStatus discoverIdleStatus)
        {
            // Successful, Undefined and NotConnectableToAnyHI are handled here directly. Every
            // other status is first turned into a message and then given its retry action, in that
            // order, so the text is set before a retry or a Pair event can run.
            switch (discoverIdleStatus)
            {
                case ConnectionManagerDiscoverIdleStatus.Successful:
                    ChangeToDoneState();
                    break;
                case ConnectionManagerDiscoverIdleStatus.Undefined:
                    // An Undefined status sets the status text to an empty string id and removes
                    // all buttons.
                    UpdateStatusText(new StringsIds());
                    Buttons.Clear();
                    break;
                case ConnectionManagerDiscoverIdleStatus.NotConnectableToAnyHI:
                    // Sends Fail to the state machine instead of offering a retry.
                    StateMachine.OnEvent(EntryFlowEventEnum.Fail, this);
                    break;
                default:
                    ShowMessageForErrorCodes(discoverIdleStatus);
                    HandleRetryStrategyForErrorCodes(discoverIdleStatus);
                    break;
            }
        }

        #endregion

        #region ViewModels

        /// <summary>
        /// Merged state of both sides, computed by SystemStateFrom; a change rebuilds both the
        /// title and the greeting label.
        /// </summary>
        private ConnectionState _hearingAidSystemState = ConnectionState.Undefined;
        public ConnectionState HearingAidSystemState
        {
            get { return _hearingAidSystemState; }
            set
            {
                // SetProperty reports whether the value changed, so the labels are rebuilt only on
                // a real state change.
                if (SetProperty(ref _hearingAidSystemState, value))
                {
                    TitleLabelModel = TitleLabelModelFromState(HearingAidSystemState);
                    GreetingLabelModel = GreetingLabelModelFromState(HearingAidSystemState);
                }
            }
        }

        private ConnectionState _leftHearingAidState = ConnectionState.Undefined;
        public ConnectionState LeftHearingAidState
        {
            get { return _leftHearingAidState; }
            set
            {
                // A change on either side recomputes the system state from both current side
                // values; for example, setting left to Connecting while right is Succeeded gives
                // Connecting.
                if (SetProperty(ref _leftHearingAidState, value))
                {
                    HearingAidSystemState = SystemStateFrom(
                        LeftHearingAidState,
                        RightHearingAidState);
                }
            }
        }

        private ConnectionState _rightHearingAidState = ConnectionState.Undefined;
        public ConnectionState RightHearingAidState
        {
            get { return _rightHearingAidState; }
            set
            {
                if (SetProperty(ref _rightHearingAidState, value))
                {
                    HearingAidSystemState = SystemStateFrom(
                        LeftHearingAidState,
                        RightHearingAidState);
                }
            }
        }

        private LabelViewModel _greetingLabelModel;
        public LabelViewModel GreetingLabelModel
        {
            get { return _greetingLabelModel; }
            set { SetProperty(ref _greetingLabelModel, value); }
        }

        #endregion

        /// <summary>
        /// Per-side and merged connection states; SystemStateFrom ranks Failed above Connecting,
        /// then Discovering, and counts anything else as Succeeded.
        /// </summary>
        public enum ConnectionState
        {
            Undefined,
            Connecting,
            Discovering,
            Succeeded,
            Failed
        }
        #region Helper Methods
        /// <summary>
        /// Puts the screen into its finished form: a thanks header, wizard step 3, check mark and
        /// success on the connection view, a single centered end-flow button, and detached event
        /// handlers.
        /// </summary>
        private void ChangeToDoneState()
        {
            TitleLabelModel.Text = new StringsIds("GCConnectingHeaderThanks").ToUpper();
            WizardStatus.CurrentStep = 3;
            // The title's Text is changed on the existing label object, so TitleLabelModel and
            // WizardStatus are announced explicitly for bindings to read them again.
            RaisePropertyChanged(() => TitleLabelModel);
            RaisePropertyChanged(() => WizardStatus);
            connectionViewModel.EnableCheckMark = true;
            connectionViewModel.Success = true;
            Buttons.Clear();
            Buttons.Add(CreateEndEntryFlowButton(Alignment.Center));
            // Handlers are detached only after the finished screen is fully set up.
            DetachEventHandlers();
        }

        private void HandleRetryStrategyForErrorCodes(ConnectionManagerDiscoverIdleStatus discoverIdleStatus)
        {
            // Chooses the follow-up action for each error. The listed retry cases start a new
            // discovery attempt and pass false to ConfigureRetryButton. HINotPaired hands over to
            // pairing with a Pair event. Any other code only passes true to ConfigureRetryButton.
            switch (discoverIdleStatus)
            {
                case ConnectionManagerDiscoverIdleStatus.DiscoverTimeoutWhilePairing:
                    // A timeout while pairing retries discovery only when Bluetooth is on; the
                    // retry-button setup runs either way.
                    if (BleManager.State == BLEState.TurnedOn)
                    {
                        TriggerDiscoverAttempt(true);
                    }
                    ConfigureRetryButton(false);
                    break;
                case ConnectionManagerDiscoverIdleStatus.NotConnectableToLeftHI:
                case ConnectionManagerDiscoverIdleStatus.NotConnectableToRightHI:
                    TriggerDiscoverAttempt(false);
                    ConfigureRetryButton(false);
                    break;
                case ConnectionManagerDiscoverIdleStatus.HINotPaired:
                    StateMachine.OnEvent(EntryFlowEventEnum.Pair, this);
                    break;
                case ConnectionManagerDiscoverIdleStatus.NotConnectableToAnyHI:
                    Buttons.Clear();
                    Buttons.Add(CreateEnableDemoButton(Alignment.Center));
                    ConfigureRetryButton(false);
                    break;
                default:
                    ConfigureRetryButton(true);
                    break;
            }
        }

        private void ShowMessageForErrorCodes(ConnectionManagerDiscoverIdleStatus discoverIdleStatus)
        {
            // Maps each error status to the status text shown; statuses not listed fall back to
            // the general error message.
            switch (discoverIdleStatus)
            {
                case ConnectionManagerDiscoverIdleStatus.DiscoverTimeoutWhilePairing:
                    ShowBluetoothMessage();
                    break;
                case ConnectionManagerDiscoverIdleStatus.HINotPaired:
                    UpdateStatusText(new StringsIds("GCErrorMsgNoPairedHi"));
                    break;
                case ConnectionManagerDiscoverIdleStatus.NotConnectableToLeftHI:
                case ConnectionManagerDiscoverIdleStatus.NotConnectableToRightHI:
                    UpdateStatusText(new StringsIds("GCErrorMessageGeneralAuto"));
                    break;
                case ConnectionManagerDiscoverIdleStatus.HIsAreDisconnected:
                    UpdateStatusText(new StringsIds("GCErrorMsgHIsDisconnected"));
                    break;
                case ConnectionManagerDiscoverIdleStatus.NotConnectableToAnyHI:
                    // The message is built as a fixed first line followed by the localized
                    // incompatibility text on a second line, rather than from a single string id.
                    UpdateStatusText(new StringsIds(null, $"Not compatible\n{(new StringsIds("GCErrorMsgNotCompatible3"))}"));
                    break;
                default:
                    UpdateStatusText(new StringsIds("GCErrorMessageGeneral"));
                    break;
            }
        }

        /// <summary>
        /// This step is number 2 in the wizard footer; ChangeToDoneState moves it to 3.
        /// </summary>
        protected override void SetupHeaderAndFooter()
        {
            // Header
            HeaderTitle = new StringsIds("GCTitle");

            // Footer
            WizardStatus.CurrentStep = 2;
        }

        protected override ConnectionStatus ConnectionStatusForDiscovery()
        {
            // Shows progress while discovery is running and the value has not passed 100, and
            // success otherwise. For example, DiscoverInProgress with progress 42.0 gives
            // ConnectionProgress, and once DiscoverInProgress is false the side shows
            // ConnectionSucceeded.
            return HearingSystemDiscoverProgress.DiscoverInProgress && HearingSystemDiscoverProgress.DiscoverProgress <= 100.0 ?
                ConnectionStatus.ConnectionProgress : ConnectionStatus.ConnectionSucceeded;
        }

        /// <summary>
        /// Connecting, Discovering and Succeeded share the upper-cased wait title and Failed gets
        /// the connection-failed title. Undefined, or any other value, returns the shared EmptyText
        /// label.
        /// </summary>
        private LabelViewModel TitleLabelModelFromState(ConnectionState state)
        {
            switch (state)
            {
                case ConnectionState.Connecting:
                case ConnectionState.Discovering:
                case ConnectionState.Succeeded:
                    return new LabelViewModel()
                    {
                        Text = new StringsIds("EntryflowWaitTitle").ToUpper(),
                        FontStyle = SharedThemeManager.LightTheme.FontStyles.BodyLeft
                    };
                case ConnectionState.Failed:
                    return new LabelViewModel()
                    {
                        Text = new StringsIds("EntryflowWaitTitleConnectionFailed").ToUpper(),
                        FontStyle = SharedThemeManager.LightTheme.FontStyles.BodyLeft
                    };
                case ConnectionState.Undefined:
                default:
                    return EmptyText;
            }
        }

        /// <summary>
        /// Uses the same grouping as the title, but Failed shows the done greeting text rather than
        /// a failure-specific one.
        /// </summary>
        private LabelViewModel GreetingLabelModelFromState(ConnectionState state)
        {
            switch (state)
            {
                case ConnectionState.Connecting:
                case ConnectionState.Discovering:
                case ConnectionState.Succeeded:
                    return new LabelViewModel()
                    {
                        Text = new StringsIds("EntryflowWaitGreeting"),
                        FontStyle = SharedThemeManager.LightTheme.FontStyles.BodyLeft
                    };
                case ConnectionState.Failed:
                    return new LabelViewModel()
                    {
                        Text = new StringsIds("EntryflowDoneGreeting"),
                        FontStyle = SharedThemeManager.LightTheme.FontStyles.BodyLeft
                    };
                default:
                    return EmptyText;
            }
        }

        /// <summary>
        /// Checks in a fixed priority, so one failed side fails the whole system. For example, left
        /// Succeeded with right Discovering gives Discovering, left Connecting with right Failed
        /// gives Failed, and both Undefined falls through to Succeeded.
        /// </summary>
        private ConnectionState SystemStateFrom(ConnectionState leftState, ConnectionState rightState)
        {
            if (leftState == ConnectionState.Failed || rightState == ConnectionState.Failed)
                return ConnectionState.Failed;

            if (leftState == ConnectionState.Connecting || rightState == ConnectionState.Connecting)
                return ConnectionState.Connecting;

            if (leftState == ConnectionState.Discovering || rightState == ConnectionState.Discovering)
                return ConnectionState.Discovering;

            return ConnectionState.Succeeded;
        }

        #endregion
    }
}
