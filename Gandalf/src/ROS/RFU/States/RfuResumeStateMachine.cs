/*
 * Defines the states and events for resuming an interrupted RFU installation. After setup, the
 * RebootNeeded flag chooses between the intro screen and a reboot branch that shows, waits for and
 * confirms the reboot. That branch returns to the intro when it completes. Guards read flags on
 * the state instance and compare string events. Resume from the intro ends the machine. Confirmed
 * cancellations lead to a failure screen under recoveryCancelled, which reports the failure and
 * cleans up before Close ends the machine.
 */
using Common.Logging;
using Common.Statemachine.Model;
using System;

namespace Gandalf.ROS.RFU.States
{
    public class RfuResumeStateMachine : global::Common.Statemachine.Model.StateMachine<AbstractRfuResumeInstance>
    {
        private const string DefaultName = "RfuResumeInstallation";

        public RfuResumeStateMachine(string name = DefaultName)
            : base(name)
        {
            var init = this.CreatePseudoState("initial", PseudoStateKind.Initial);
            var final = this.CreatePseudoState("end", PseudoStateKind.Final);

            // The async setup must fill RebootNeeded before the InitCompleted event is sent,
            // because both outgoing guards read that flag.
            var initializing = this.CreateState("initializing")
                .Entry(async s => { await s.SetupAsync(); });

            // Composite state grouping the intro and its cancel confirmation; it has no entry
            // action of its own.
            var resuming = this.CreateState("resuming");

            var displayingIntro = resuming.CreateState("displayingIntro")
                .Entry(s => { s.SetupIntroDisplay(); });

            var cancelling = resuming.CreateState("cancelling")
                .Entry(s => { s.SetupCancellingDisplay(); });

            var handlingRebootNeeded = this.CreateState("handlingRebootNeeded");

            var displayingRebootNeeded = handlingRebootNeeded.CreateState("displayingRebootNeeded")
                .Entry(s => { s.SetupRebootNeededDisplay(); });
            var cancellingReboot = handlingRebootNeeded.CreateState("cancellingReboot")
                .Entry(s => { s.SetupCancellingRebootDisplay(); });

            // The display is set up before the wait starts, so the waiting screen is visible while
            // HandleWaitForRebootAsync runs.
            var waitingForReboot = handlingRebootNeeded.CreateState("waitingForReboot")
                .Entry(async s => 
                { 
                    s.SetupWaitingForRebootDisplay();
                    await s.HandleWaitForRebootAsync();
                });

            var displayingRebootCompleted = handlingRebootNeeded.CreateState("displayingRebootCompleted")
                .Entry(async s => 
                { 
                    s.SetupRebootCompletedDisplay();
                    await s.HandleRebootCompletedAsync();
                });

            var cancellingWaitingForReboot = handlingRebootNeeded.CreateState("cancellingWaitingForReboot")
                .Entry(s => { s.SetupCancellingWaitingForRebootDisplay(); });

            // Parent of both failure screens, so either failure path passes through this state,
            // whose entry reports the failure and then calls Cleanup.
            var recoveryCancelled = this.CreateState("recoveryCancelled")
                .Entry(async s => 
                { 
                    await s.ReportFailureAsync();

                    // Cleanup
                    s.Cleanup();
                });

            var failureNotWorking = recoveryCancelled.CreateState("failedNotWorking")
                .Entry(s => { s.SetupFailedNotWorkingDisplay(); });

            var failureWithWorkingHis = recoveryCancelled.CreateState("failedWithWorkingHIs")
                .Entry(s => { s.SetupFailedWithWorkingHIsDisplay(); });

            init.To(initializing);
            // The two guards are complementary on RebootNeeded, so InitCompleted matches exactly
            // one of these transitions.
            initializing
                .To(displayingIntro).When<string>((evt, s) => (evt == "InitCompleted") && (!s.RebootNeeded));
            initializing
                .To(displayingRebootNeeded).When<string>((evt, s) => (evt == "InitCompleted") && (s.RebootNeeded));

            displayingIntro
                .To(cancelling).When<string>((evt) => evt == "RequestCancel");
            // Resume runs DisplayResumeInstallation as the transition's effect and leaves the
            // machine at its final state.
            displayingIntro
                .To(final).When<string>((evt) => evt == "Resume").Effect(s => { s.DisplayResumeInstallation(); });
            cancelling.To(displayingIntro).When<string>((evt) => evt == "AbortCancel");

            displayingRebootNeeded
                .To(cancellingReboot).When<string>((evt) => evt == "RequestCancel");
            cancellingReboot.To(displayingRebootNeeded).When<string>((evt) => evt == "AbortCancel");

            cancellingReboot.To(failureNotWorking).When<string>((evt) => evt == "Cancel");

            displayingRebootNeeded.To(waitingForReboot).When<string>((evt) => evt == "ContinueWaitForReboot");

            // Check if the HI has been rebooted successfully
            waitingForReboot
                .To(displayingRebootCompleted).When<string>((evt, s) => (evt == "WaitingForRebootCompleted") && (!s.RebootFailed));
            // RebootFailed chooses the outcome: a failed reboot goes straight to the not-working
            // failure screen instead of the completed screen.
            waitingForReboot
                .To(failureNotWorking).When<string>((evt, s) => (evt == "WaitingForRebootCompleted") && (s.RebootFailed));
            // Cancelling while waiting shows a confirmation. AbortCancel returns to waiting, and
            // its entry runs the wait handling again.
            waitingForReboot.To(cancellingWaitingForReboot).When<string>((evt) => evt == "RequestCancel");
            cancellingWaitingForReboot.To(waitingForReboot).When<string>((evt) => evt == "AbortCancel");
            cancellingWaitingForReboot.To(failureNotWorking).When<string>((evt) => evt == "Cancel");
            // Attached to the parent handlingRebootNeeded rather than to one of its substates, and
            // leads back to the intro.
            handlingRebootNeeded.To(displayingIntro).When<string>((evt) => evt == "HandlingRebootCompleted");

            // Cancellation transitions
            cancelling.To(failureNotWorking).When<string>((evt, s) => (evt == "Cancel") && (!s.InNormalMode));
            cancelling.To(failureWithWorkingHis).When<string>((evt, s) => (evt == "Cancel") && (s.InNormalMode));
            // Close is accepted on the parent recoveryCancelled, so it ends the machine from
            // either failure screen.
            recoveryCancelled.To(final).When<string>((evt) => evt == "Close");
        }
    }
}
