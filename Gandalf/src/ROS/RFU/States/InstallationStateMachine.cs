/*
 * Builds the hierarchical state machine that runs a remote firmware update installation over
 * AbstractRfuInstallation, which holds the data and does the work in each state's entry and exit
 * actions. A run starts in showingInstallTips and moves through preparing, writing and
 * finishingInstall on string events. It loops back to the tips for each further package and ends
 * in succeeded. Failure events lead to failure states, from which the user can retry, roll back or
 * give up. The finished states report the result to the cloud when they are left, and a static
 * flag shared by all instances stops a second run from starting while one is in progress.
 */
using Common;
using Common.Logging;
using Common.Statemachine.Model;
using Gandalf.Classes;
using Gandalf.ROS.Common;
using CyveZo.XPlatform.CloudCommonData;
using System;

namespace Gandalf.ROS.RFU.States
{
    public class InstallationStateMachine : global::Common.Statemachine.Model.StateMachine<AbstractRfuInstallation>
    {
        private const string DefaultName = "RfuInstallation";
        /// <summary>
        /// When true, the single-run guard applies even in demo mode, so tests can exercise it.
        /// </summary>
        private readonly bool runFromUnitTest;

        private static readonly ILogger logger = LogProvider.LogManager.GetLogger<InstallationStateMachine>();

        /// <summary>
        /// Shared by all instances: set once a run leaves the install tips for preparing and
        /// cleared on entering finished, so it stays set through retries and rollback.
        /// </summary>
        public static bool HasRunningInstances { get; private set; }

        public static void ResetHasRunningInstances()
        {
            HasRunningInstances = false;
        }

        public InstallationStateMachine(string name = DefaultName, bool runFromUnitTest = false) : base(name)
        {
            this.runFromUnitTest = runFromUnitTest;

            var initialPseudoState = this.CreatePseudoState("initial", PseudoStateKind.Initial);

            // Parent of preparing, writing and finishingInstall; its entry runs when any of them
            // is entered from outside it, and its failure transitions further down apply to
            // whichever child is active.
            var installingState = this.CreateState("installing")
                .Entry(s =>
                {
                    s.SetInProgressStatus();
                    s.CreateInstallUIElements();
                })
                .Exit(s =>
                {
                    s.ClearInstallationStatus();
                });

            // Entered at the start and again for each further package; the retry count is reset
            // only after the tips have been shown.
            var showingInstallTipsState = this.CreateState("showingInstallTips")
                .Entry(async s =>
                {
                    s.CreateInstallTipsUIElements();
                    await s.ShowInstallTipsForCurrentPackage();
                    s.ResetRetryCount();
                });

            // PrepareAsync runs the whole firmware write, and while it is still running its
            // progress reports raise PreparingCompleted and WritingCompleted, which move the
            // machine on into writing and finishingInstall.
            var preparingState = installingState.CreateState("preparing")
                .Entry(async s =>
                {
                    await s.PrepareAsync();
                });

            var writingState = installingState.CreateState("writing")
                .Entry(async s =>
                {
                    await s.WriteAsync();
                });

            var finishingInstallState = installingState.CreateState("finishingInstall")
                .Entry(async s =>
                {
                    await s.FinishInstallationAsync();
                });

            // Parent of the Bluetooth, certificate and general failure states; its Retry, Restore,
            // UserCancelled and Fail transitions apply to all three.
            var failingState = this.CreateState("failing")
                .Entry(s =>
                {
                    s.SetFailingStatus();
                });

            var bluetoothFailureState = failingState.CreateState("bluetoothFailure")
                .Entry(s =>
                {
                    s.BluetoothFailingAsync();
                })
                .Exit(s =>
                {
                    s.CleanupBluetoothFailing();
                });

            var certificateFailureState = failingState.CreateState("certificateFailure")
                .Entry(async s =>
                {
                    await s.CertificateFailingAsync();
                });

            var generalFailureState = failingState.CreateState("generalFailure")
                .Entry(async s =>
                {
                    await s.GeneralFailingAsync();
                });

            // Kept outside failing, so a battery failure offers only Retry or Abort, not Restore
            // or cancellation.
            var batteryFailureState = this.CreateState("batteryFailure")
                .Entry(s =>
                {
                    s.HandleBatteryFailure();
                    s.CreateFailingUIElements();
                    s.ShowFailing();
                });

            // Parent of the three end states; entering it clears the single-run guard and leaving
            // it sends the result to the cloud.
            var finishedState = this.CreateState("finished")
                .Entry(s =>
                {
                    logger.Trace("finished entry");
                    HasRunningInstances = false;
                })
                .Exit(async s =>
                {
                    await s.WriteCloudStatusToCloudAsync();
                });

            var succeededState = finishedState.CreateState("succeeded")
                .Entry(async s =>
                {
                    s.SetSucceededStatus();
                    await s.ShowSuccessAsync();
                });

            var failedState = finishedState.CreateState("failed")
                .Entry(async s =>
                {
                    s.SetFailedStatus();
                    await s.ShowFailureAsync();
                });

            var abortedBatteryState = finishedState.CreateState("abortedBattery")
                .Entry(s =>
                {
                    s.SetAbortedStatus();
                    s.ShowAbortedBattery();
                });

            // Same entry and exit as installing, but its only child restores the previous
            // firmware, and it is reached only by Restore from a failing state.
            var rollingBackState = this.CreateState("rollingBack")
                .Entry(s =>
                {
                    s.SetInProgressStatus();
                    s.CreateInstallUIElements();
                })
                .Exit(s =>
                {
                    s.ClearInstallationStatus();
                });

            var preparingRollbackState = rollingBackState.CreateState("preparingRollback")
                .Entry(async s =>
                {
                    await s.PrepareRollbackAsync();
                });

            var endPseudoState = this.CreatePseudoState("end", PseudoStateKind.Terminate);

            // With HasRunningInstances set, starting another run throws here unless in demo mode
            // outside tests; e.g. flag true, demo mode on, runFromUnitTest false gives true &&
            // (false || false) = false, so no exception.
            initialPseudoState.To(showingInstallTipsState)
                .Effect(x =>
                {
                    if (HasRunningInstances && (runFromUnitTest || !DemoModeHelper.IsInDemoMode))
                    {
                        throw new InvalidOperationException("Cannot start a new RFU installation when another one is already running.");
                    }
                });
            // The guard is raised here, after the tips rather than at start, and only under the
            // same demo-mode condition as the check above.
            showingInstallTipsState.To(preparingState).When(arg => arg == "ShowingInstallTipsCompleted")
                .Effect(x =>
                {
                    if (runFromUnitTest || !DemoModeHelper.IsInDemoMode)
                    {
                        HasRunningInstances = true;
                    }
                });
            preparingState.To(writingState).When(arg => arg == "PreparingCompleted");
            writingState.To(finishingInstallState).When(arg => arg == "WritingCompleted");
            // With more packages left, the current package's status is reported and the next
            // package becomes current before its tips are shown; with none left, the next line
            // moves to succeeded.
            finishingInstallState.To(showingInstallTipsState).When((evt, s) => evt == "FinishingCompleted" && s.NextPackage != null).Effect(s => { s.WriteCloudStatusToCloudAsync(); s.GoToNextPackage(); });
            finishingInstallState.To(succeededState).When((evt, s) => evt == "FinishingCompleted" && s.NextPackage == null);
            succeededState.To(endPseudoState);
            installingState.To(bluetoothFailureState).When(arg => arg == "BluetoothFail");
            installingState.To(certificateFailureState).When(arg => arg == "CertificateFail");
            installingState.To(generalFailureState).When(arg => arg == "Fail");
            installingState.To(batteryFailureState).When(arg => arg == "BatteryFail");
            // Retry enters preparing from outside installing, so installing's entry sets the
            // in-progress status and rebuilds the install UI again.
            failingState.To(preparingState).When(arg => arg == "Retry");
            batteryFailureState.To(preparingState).When(arg => arg == "Retry");
            batteryFailureState.To(abortedBatteryState).When(arg => arg == "Abort");
            abortedBatteryState.To(endPseudoState).When(arg => arg == "Close");
            failedState.To(endPseudoState).When(arg => arg == "Close");
            // Both rollback outcomes end in failed, while errors during the rollback route to the
            // same failure states as during installation.
            failingState.To(preparingRollbackState).When(arg => arg == "Restore");
            rollingBackState.To(failedState).When((evt, s) => evt == "RestoreCompleted");
            rollingBackState.To(failedState).When((evt, s) => evt == "RestoreFailed").Effect(s => { s.RestoreFailed = true; });
            rollingBackState.To(bluetoothFailureState).When(arg => arg == "BluetoothFail");
            rollingBackState.To(certificateFailureState).When(arg => arg == "CertificateFail");
            rollingBackState.To(generalFailureState).When(arg => arg == "Fail");
            rollingBackState.To(batteryFailureState).When(arg => arg == "BatteryFail");
            // Cancelling, or failing again from a failure state, ends the run as failed without a
            // rollback.
            failingState.To(failedState).When(s => s == "UserCancelled");
            failingState.To(failedState).When(s => s == "Fail");
        }
    }
}
