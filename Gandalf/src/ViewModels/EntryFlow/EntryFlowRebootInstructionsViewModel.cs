/*
 * Runs the discover step of the entry flow: it starts a discover attempt, shows a spinner until
 * discovery succeeds, and turns connection-manager events into state-machine events. Two
 * trusted-bond phases fire the Auto event. Idle discover results can complete the flow after a 200
 * ms delay, fail it, route to pairing, or start a new attempt once Bluetooth is back on. Otherwise
 * they show an error text and possibly a retry button. The spinner is recomputed on init, on
 * refresh and on every idle result, so it always follows the connection manager's current discover
 * state.
 */
using System;
using System.Threading.Tasks;
using Gandalf.Classes;
using Gandalf.ViewModels.Common;
using MvvmCross.Platform;
using BLE;
using Plugin.Battery.Abstractions;
using Model;

namespace Gandalf.ViewModels.EntryFlow
{
    public class EntryFlowRebootInstructionsViewModel : EntryFlowViewModel
    {
        /// <summary>
        /// This is the backing field for ShowSpinner; only ShowSpinner's setter should change it,
        /// so the view gets notified.
        /// </summary>
        private bool _showSpinner;

        /// <summary>
        /// Each read builds a new icon view model.
        /// </summary>
        public IconViewModel IconViewModel
        {
            get
            {
                return new IconViewModel()
                {
                    IconName = "prg_favorite_outlined_m",
                    NormalColor = SharedThemeManager.LightTheme.ElementDialog
                };
            }
        }
        public IconViewModel HiFoundImage
        {
            get
            {
                return new IconViewModel()
                {
                    IconName = "pairing_found01",
                    NormalColor = GNColor.Empty
                };
            }
        }

        public LabelViewModel TitleLabelModel
        {
            get
            {
                return new LabelViewModel()
                {
                    Text = new StringsIds("GCConnecting2BHeader").ToUpper(),
                    FontStyle = SharedThemeManager.LightTheme.FontStyles.BodyCentered
                };
            }
        }

        /// <summary>
        /// This first attempt passes false. The Bluetooth-recovery path in
        /// HandleRetryStrategyForErrorCodes passes true.
        /// </summary>
        protected override void OnInit()
        {
            TriggerDiscoverAttempt(retryDiscoverAttempt: false);
            ConfigureSpinner();            
        }

        /// <summary>
        /// After the base refresh, the spinner is re-derived from the discover state, which may
        /// have changed meanwhile.
        /// </summary>
        public virtual void Refresh()
        {
            base.Refresh();
            ConfigureSpinner();
        }


        protected override void SetupHeaderAndFooter()
        {
            HeaderTitle = new StringsIds("GCTitle");
            // This screen reports itself as wizard step 0.
            WizardStatus.CurrentStep = 0;
        }

        protected override void HandleTrustedBondPhaseChanged(ConnectionManagerTrustedBondPhase trustedbondphase)
        {
            // Only these two phases act; every other phase leaves the screen as it is.
            switch(trustedbondphase)
            {
                case ConnectionManagerTrustedBondPhase.StepFourCompleted:
                case ConnectionManagerTrustedBondPhase.StepEightPhoneCheckTrustProfileCompleted:
                    // The spinner is hidden after the Auto event has been sent, not before.
                    StateMachine.OnEvent(EntryFlowEventEnum.Auto, this);
                    ShowSpinner = false;
                    break;
            }
        }

        public bool ShowSpinner
        {
            get
            {
                return _showSpinner;
            }
            set
            {
                // SetProperty raises the change notification only when the new value differs from
                // the stored one.
                SetProperty(ref _showSpinner, value);
            }
        }

        private void ConfigureSpinner()
        {
            // Any discover state other than DiscoverSuccess, including not yet started, shows the
            // spinner.
            if (ConnectionManager.DiscoverState == ConnectionManagerDiscoverState.DiscoverSuccess)
                ShowSpinner = false;
            else
                ShowSpinner = true;
        }

        /// <summary>
        /// Completion is judged by the connection manager's own idle status together with
        /// descriptor completeness, not by the argument. The argument only chooses between
        /// ignoring, failing, or showing an error and retry.
        /// </summary>
        protected override async void HandleIdleDiscoverState(ConnectionManagerDiscoverIdleStatus discoverIdleStatus)
        {
            ConfigureSpinner();

            if (ConnectionManager.DiscoverIdleStatus == ConnectionManagerDiscoverIdleStatus.Completed && ConnectionManager.HearingSystemDescriptor.IsComplete)
            {
                // Being async void, the handler returns to its caller during this 200 ms wait, and
                // the Completed event fires afterwards.
                await Task.Delay(200);
                StateMachine.OnEvent(EntryFlowEventEnum.Completed, this);
                return;
            }

            // For example, Completed with an incomplete descriptor ends up here and does nothing,
            // and so does NotSet.
            if (discoverIdleStatus == ConnectionManagerDiscoverIdleStatus.Completed ||
                discoverIdleStatus == ConnectionManagerDiscoverIdleStatus.NotSet)
                return;


            if (discoverIdleStatus == ConnectionManagerDiscoverIdleStatus.GeneralUnknownError)
            {
                StateMachine.OnEvent(EntryFlowEventEnum.Fail, this);
                return;
            }

            // The error text is set before the retry strategy runs, because the strategy may send
            // a state-machine event and move away from this screen.
            ShowMessageForErrorCodes(discoverIdleStatus);
            HandleRetryStrategyForErrorCodes(discoverIdleStatus);

        }



        /// <summary>
        /// For example, ErrorBluetoothOff while BleManager is On starts a new discover attempt and
        /// hides the retry button. If Bluetooth is still not On, it only hides the button.
        /// </summary>
        private void HandleRetryStrategyForErrorCodes(ConnectionManagerDiscoverIdleStatus discoverIdleStatus)
        {

            var showRetryButton = false;

            if (discoverIdleStatus == ConnectionManagerDiscoverIdleStatus.ErrorBluetoothOff)
            {
                if (BleManager.State == BLEState.On)
                {
                    TriggerDiscoverAttempt(retryDiscoverAttempt: true);
                }
            }
            else if (discoverIdleStatus == ConnectionManagerDiscoverIdleStatus.StatusFitnotCompleted ||
                     discoverIdleStatus == ConnectionManagerDiscoverIdleStatus.StatusOnlyVerifing)
            {
                // Fit-not-completed and only-verifying always get a retry button.
                showRetryButton = true;
            }
            else if (discoverIdleStatus == ConnectionManagerDiscoverIdleStatus.ErrorNotPaired)
            {
                // The Pair event returns early, so the retry button is left as it was.
                StateMachine.OnEvent(EntryFlowEventEnum.Pair, this);
                return;
            }
            else if (discoverIdleStatus == ConnectionManagerDiscoverIdleStatus.GeneralUnknownError)
            {
                StateMachine.OnEvent(EntryFlowEventEnum.Fail, this);
                return;
            }
            else
            {
                // For other codes such as ErrorHIs, an unsupported system or one not fit for iOS
                // fails the flow and still hides the retry button. Any other system gets a retry
                // button.
                if (ConnectionManager.HearingSystemDescriptor.HearingSystemSupportedStatus == HearingSystemSupportedStatus.NotSupported ||
                        ConnectionManager.HearingSystemDescriptor.HearingSystemSupportedStatus == HearingSystemSupportedStatus.SupportedButNotFitIos)
                {
                    StateMachine.OnEvent(EntryFlowEventEnum.Fail, this);
                }
                else
                {
                    showRetryButton = true;
                }
            }

            ConfigureRetryButton(showRetryButton);
        }

        private void ShowMessageForErrorCodes(ConnectionManagerDiscoverIdleStatus discoverIdleStatus)
        {
            // The texts match the retry strategy's cases: Bluetooth off has its own message
            // routine, and fit-not-completed, only-verifying and any unlisted code share the
            // general error text.
            switch (discoverIdleStatus)
            {
                case ConnectionManagerDiscoverIdleStatus.ErrorBluetoothOff:
                    ShowBluetoothMessage();
                    break;

                case ConnectionManagerDiscoverIdleStatus.ErrorNotPaired:
                    UpdateStatusText(new StringsIds("GCErrorMsgNoPairedHi"));
                    break;

                case ConnectionManagerDiscoverIdleStatus.StatusFitnotCompleted:
                case ConnectionManagerDiscoverIdleStatus.StatusOnlyVerifing:
                    UpdateStatusText(new StringsIds("GCErrorMessageGeneral"));
                    break;

                case ConnectionManagerDiscoverIdleStatus.ErrorHIs:
                    UpdateStatusText(new StringsIds("GCErrorMsgHIsDisconnected"));
                    break;

                default:
                    UpdateStatusText(new StringsIds("GCErrorMessageGeneral"));
                    break;

            }
        }

    }

}
