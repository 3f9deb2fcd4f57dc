/*
 * Runs the reboot step of the entry flow by overriding hooks of EntryFlowViewModel for
 * trusted-bond phases and discovery idle statuses. RebootState is the central state. Its setter
 * picks the animation and the title, and it starts the countdown timer only in Disconnected,
 * stopping it in every other state. Bond phase OK marks the reboot as succeeded and sends Auto to
 * the state machine, while ERROR and NONE switch to Disconnected. For discovery errors, a status
 * message is shown first. The code then sends Retry, Pair or Fail to the state machine, or falls
 * back to the standard retry button.
 */
using System;
using Gandalf.Classes;
using Gandalf.Helpers;
using Gandalf.Services;
using Gandalf.ViewModels.Common;
using BLE;
using Model;

namespace Gandalf.ViewModels.EntryFlow
{
    public class EntryFlowRebootViewModel : EntryFlowViewModel
    {
        private static readonly TimeSpan DefaultMonitoringInterval = TimeSpan.FromSeconds(20);
        private static readonly TimeSpan DefaultCountDownTime = TimeSpan.FromSeconds(20);

        private readonly CountDownTimer _countDownTimer;

        private RebootState _state;
        private AnimationState _activeAnimation;

        public EntryFlowRebootViewModel()
        {
            _countDownTimer = new CountDownTimer(DefaultCountDownTime, DefaultMonitoringInterval, OnTimerElapsed);
            TitleLabelModel = new LabelViewModel { Text = new StringsIds("EntryflowRebootTitle").ToUpper(), FontStyle = SharedThemeManager.LightTheme.FontStyles.BodyCentered };
        }

        /// <summary>
        /// Evaluated on each read, so it follows the current descriptor; the two asset names differ
        /// only by the leading r used when recharging is supported.
        /// </summary>
        public string RebootVideo
        {
            get
            {
                if (!ConnectionManager.HearingSystemDescriptor.IsRechargeableSupported)
                {
                    return "hi_reboot_trusted";
                }
                else
                {
                    return "rhi_reboot_trusted";
                }
            }
        }

        /// <summary>
        /// Enters Rebooting at start. Because _state starts as Idle, the first enum member,
        /// SetProperty sees a change and the switch runs: it stops the timer and shows the reboot
        /// animation.
        /// </summary>
        protected override void OnInit()
        {
            State = RebootState.Rebooting;
        }

        /// <summary>
        /// NONE and ERROR both lead to Disconnected, which starts the countdown. For OK, State is
        /// set to Succeeded before Auto is sent, so the timer is already stopped when the flow
        /// moves on. Any other value leaves State unchanged.
        /// </summary>
        protected override void HandleTrustedBondPhaseChanged(ConnectionManagerTrustedBondPhase trustedbondphase)
        {
            switch (trustedbondphase)
            {
                case ConnectionManagerTrustedBondPhase.ERROR: State = RebootState.Disconnected; break;
                case ConnectionManagerTrustedBondPhase.REBOOT: State = RebootState.Rebooting; break;
                case ConnectionManagerTrustedBondPhase.OK:
                    State = RebootState.Succeeded;
                    StateMachine.OnEvent(EntryFlowEventEnum.Auto, this);
                    break;
                case ConnectionManagerTrustedBondPhase.NONE: State = RebootState.Disconnected; break;
            }
        }

        protected override void HandleIdleDiscoverState(ConnectionManagerDiscoverIdleStatus discoverIdleStatus)
        {
            // NONE and BLE_RECEIVER_NOT_STARTED are not errors on this screen. Every other status
            // gets its message first and then its retry handling, in that order.
            if (discoverIdleStatus == ConnectionManagerDiscoverIdleStatus.NONE || discoverIdleStatus == ConnectionManagerDiscoverIdleStatus.BLE_RECEIVER_NOT_STARTED) return;

            ShowMessageForErrorCodes(discoverIdleStatus);
            HandleRetryStrategyForErrorCodes(discoverIdleStatus);
        }

        /// <summary>
        /// INVALID_BLE_STATE sends Retry only if Bluetooth is already powered on.
        /// NO_HEARING_SYSTEMS_PAIRED goes to Pair and HEARING_SYSTEM_PAIRED_TO_OTHER_DEVICE to
        /// Fail. These three pass false to ConfigureRetryButton, and every other status passes
        /// true.
        /// </summary>
        private void HandleRetryStrategyForErrorCodes(ConnectionManagerDiscoverIdleStatus discoverIdleStatus)
        {
            bool isStandardRetryBehaviorAvailable = false;

            switch (discoverIdleStatus)
            {
                case ConnectionManagerDiscoverIdleStatus.INVALID_BLE_STATE:
                    if (BleManager.State == BLEState.POWERED_ON)
                    {
                        StateMachine.OnEvent(EntryFlowEventEnum.Retry, this);
                    }
                    break;

                case ConnectionManagerDiscoverIdleStatus.NO_HEARING_SYSTEMS_PAIRED:
                    StateMachine.OnEvent(EntryFlowEventEnum.Pair, this);
                    break;

                case ConnectionManagerDiscoverIdleStatus.HEARING_SYSTEM_PAIRED_TO_OTHER_DEVICE:
                    StateMachine.OnEvent(EntryFlowEventEnum.Fail, this);
                    break;

                case ConnectionManagerDiscoverIdleStatus.UNKNOWN:
                case ConnectionManagerDiscoverIdleStatus.INTERNAL_ERROR:
                    isStandardRetryBehaviorAvailable = true;
                    break;

                case ConnectionManagerDiscoverIdleStatus.HEARING_SYSTEM_RETRIEVAL_FAILED:
                    isStandardRetryBehaviorAvailable = true;
                    break;

                default:
                    isStandardRetryBehaviorAvailable = true;
                    break;
            }

            ConfigureRetryButton(isStandardRetryBehaviorAvailable);
        }

        /// <summary>
        /// Ignores retryDiscoverAttempt; every discover attempt requested through the base class
        /// becomes a Retry event for the state machine.
        /// </summary>
        protected override void TriggerDiscoverAttempt(bool retryDiscoverAttempt = false)
        {
             StateMachine.OnEvent(EntryFlowEventEnum.Retry, this);
        }
        
        /// <summary>
        /// HEARING_SYSTEM_PAIRED_TO_OTHER_DEVICE has no case of its own and falls to the general
        /// error text.
        /// </summary>
        private void ShowMessageForErrorCodes(ConnectionManagerDiscoverIdleStatus discoverIdleStatus)
        {
            switch (discoverIdleStatus)
            {
                case ConnectionManagerDiscoverIdleStatus.INVALID_BLE_STATE:
                    ShowBluetoothMessage();
                    break;

                case ConnectionManagerDiscoverIdleStatus.NO_HEARING_SYSTEMS_PAIRED:
                    UpdateStatusText(new StringsIds("GCErrorMsgNoPairedHi"));
                    break;

                case ConnectionManagerDiscoverIdleStatus.UNKNOWN:
                case ConnectionManagerDiscoverIdleStatus.INTERNAL_ERROR:
                    UpdateStatusText(new StringsIds("GCErrorMessageGeneralAuto"));
                    break;

                case ConnectionManagerDiscoverIdleStatus.HEARING_SYSTEM_DISCONNECTED:
                    UpdateStatusText(new StringsIds("GCErrorMsgHIsDisconnected"));
                    break;

                case ConnectionManagerDiscoverIdleStatus.HEARING_SYSTEM_RETRIEVAL_FAILED:
                    UpdateStatusText(new StringsIds("GCErrorMsgFailedTimeout"));
                    break;

				default:
                    UpdateStatusText(new StringsIds("GCErrorMessageGeneral"));
                    break;
            }
        }

        /// <summary>
        /// Stops the timer once the countdown reports completion; timeSpend is not used. For
        /// systems without recharge support, the status text is replaced with the fresh-batteries
        /// instruction, worded for BiMultiChannel or for a single instrument.
        /// </summary>
        private void OnTimerElapsed(TimeSpan timeSpend, bool completed)
        {
            if (completed)
            {
                _countDownTimer.Stop();
            }

            // Always active reboot whenever timer elapsed.
            ActiveAnimation = AnimationState.Reboot;
            
            if(!ConnectionManager.HearingSystemDescriptor.IsRechargeableSupported)
            {
                StringsIds bodyTextId = (ConnectionManager.HearingSystemDescriptor.HearingSystemConfiguration == HearingSystemConfiguration.BiMultiChannel) ? 
                   new StringsIds("ROSInstallNewFittingPlaceFreshBatteries") : new StringsIds("ROSInstallNewFittingPlaceFreshBatteriesSingle");

					UpdateStatusText(bodyTextId);

            }
        }

        /// <summary>
        /// SetProperty returns true only on a real change, so assigning the current state again
        /// does not restart the timer. Only Disconnected starts the countdown and shows the
        /// spinner. Rebooting, Idle, Failed and Succeeded all stop it, and the last three clear the
        /// animation through the default branch.
        /// </summary>
        public RebootState State
        {
            get => _state;
            set
            {
                if (SetProperty(ref _state, value))
                {
                    switch (_state)
                    {
                        case RebootState.Rebooting:
                            ActiveAnimation = AnimationState.Reboot;
                            // TitleLabelModel keeps the same instance and only its Text changes,
                            // so PropertyChanged is raised for it by hand.
                            TitleLabelModel.Text = new StringsIds("EntryflowRebootTitle").ToUpper();
                            RaisePropertyChanged(() => TitleLabelModel);
                            _countDownTimer.Stop();
                            break;

                        case RebootState.Disconnected: 
                            ActiveAnimation = AnimationState.Spinner;
                            TitleLabelModel.Text = new StringsIds("GCConnecting3BHeader").ToUpper();
                            RaisePropertyChanged(() => TitleLabelModel);
                            _countDownTimer.Start();
                            break;

                        case RebootState.Idle:
                        case RebootState.Failed:
                        case RebootState.Succeeded:

                        default:
                            ActiveAnimation = AnimationState.None;
                            _countDownTimer.Stop();
                            break;
                    }
                }
            }
        }

        public AnimationState ActiveAnimation
        {
            get => _activeAnimation;
            // Private setter, so only State and the timer callback choose the animation.
            private set => SetProperty(ref _activeAnimation, value);
        }

        #region Setups
        protected override void SetupHeaderAndFooter()
        {
            HeaderTitle = new StringsIds("GCTitle");
            // Wizard step 1, after step 0 on the prepare screen.
            WizardStatus.CurrentStep = 1;
        }
        #endregion

        public enum AnimationState
        {
            None, Reboot, Spinner
        }

        /// <summary>
        /// Rebooted has the same value as Succeeded, so a switch on this enum cannot have separate
        /// case labels for both.
        /// </summary>
        public enum RebootState
        {
            Idle,
            Rebooting,
            Disconnected,
            Failed,
            Succeeded,
            // The Android views' names for these.
            Rebooted = Succeeded
        }
    }
}
