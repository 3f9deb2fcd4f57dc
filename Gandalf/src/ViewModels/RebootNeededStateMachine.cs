/*
 * Builds the reboot-needed flow as a state machine over a RebootNeededInstance: each state's entry
 * action calls a Display method on the instance, and transitions fire when the event string
 * argument equals a RebootNeededEventNames constant. The flow starts at waitingToStart, scans for
 * hearing aids, and after a reboot runs a ready check; a failed scan leads either to the failure
 * ready-check state or straight to end, depending on instance.CanRetry. Every cancel request goes
 * through a confirming state, where CancelAborted returns to the state it came from and
 * CancelConfirmed ends the flow. Each transition into end runs exactly one Report effect.
 */
using Common.Statemachine.Model;

namespace Gandalf.ViewModels
{
    public class RebootNeededStateMachine : global::Common.Statemachine.Model.StateMachine<RebootNeededInstance>
    {
        public RebootNeededStateMachine() : base("RebootNeededStateMachine")
        {
            var initial = this.CreatePseudoState("initial", PseudoStateKind.Initial);
            var end = this.CreatePseudoState("end", PseudoStateKind.Terminate);
            var waitingToStart = this.CreateState("waitingToStart");
            waitingToStart.Entry(instance => instance.DisplayIntro());

            var scanState = this.CreateState("scanningForHearingAids");
            scanState.Entry(instance => instance.DisplayWaitingForHearingAids());

            var hearingAidsFoundState = this.CreateState("hearingAidsFound");
            hearingAidsFoundState.Entry(instance => instance.DisplayHearingAidsFound());

            var confirmCancelReboot = this.CreateState("confirmingCancelReboot");
            confirmCancelReboot.Entry(instance => instance.DisplayConfirmCancelReboot());

            var confirmCancelReadyCheck = this.CreateState("confirmingCancelReadyCheck");
            confirmCancelReadyCheck.Entry(instance => instance.DisplayConfirmCancelReadyCheck());

            var failureReadyCheckState = this.CreateState("performingFailureReadyCheck");
            // The failure count is incremented before the display is awaited, so the count already
            // includes this attempt while the failure check is shown.
            failureReadyCheckState.Entry(async instance =>
            {
                instance.IncrementFailureCount();
               await instance.DisplayFailureReadyCheck();
            });

        var successReadyCheckState = this.CreateState("performingSuccessReadyCheck");
            successReadyCheckState.Entry(async instance =>
            {
               await instance.DisplaySuccessReadyCheck();
            });

            var confirmCancelSuccessReadyCheck = this.CreateState("confirmingCancelSuccessReadyCheck");
            confirmCancelSuccessReadyCheck.Entry(instance => instance.DisplayConfirmCancelSuccessReadyCheck());
          

            // This transition has no guard, so waitingToStart is the only state the machine can
            // start in.
            initial.To(waitingToStart);

            waitingToStart.To(confirmCancelReboot).When(arg => arg == RebootNeededEventNames.RebootCancelled);
            waitingToStart.To(scanState).When(arg => arg == RebootNeededEventNames.WaitingToStartCompleted);
            confirmCancelReboot.To(waitingToStart).When(arg => arg == RebootNeededEventNames.CancelAborted);
            // A successful check from the failure state returns to waitingToStart, so the intro,
            // scan and reboot sequence runs again instead of ending.
            failureReadyCheckState.To(waitingToStart).When(arg => arg == RebootNeededEventNames.ReadyCheckSucceeded);

            scanState.To(hearingAidsFoundState).When(arg => arg == RebootNeededEventNames.ScanningSucceeded);
            // The two ScanningFailed guards differ only in CanRetry, so exactly one of them
            // matches. With retries left, the flow goes to the failure ready check; otherwise it
            // ends as failed.
            scanState.To(end).When((arg, instance) => arg == RebootNeededEventNames.ScanningFailed && !instance.CanRetry)
                .Effect(instance => instance.ReportFailed());
            scanState.To(failureReadyCheckState).When((arg, instance) => arg == RebootNeededEventNames.ScanningFailed && instance.CanRetry);
            // Only RebootCompleted leaves hearingAidsFound, because no cancel transition is
            // defined from this state.
            hearingAidsFoundState.To(successReadyCheckState).When(arg => arg == RebootNeededEventNames.RebootCompleted);

            successReadyCheckState.To(end).When(arg => arg == RebootNeededEventNames.ReadyCheckFailed)
                .Effect(instance => instance.ReportFailed());

            successReadyCheckState.To(end).When(arg => arg == RebootNeededEventNames.ReadyCheckSucceeded)
                .Effect(instance => instance.ReportSucceeded());
            successReadyCheckState.To(confirmCancelSuccessReadyCheck)
                .When(arg => arg == RebootNeededEventNames.ReadyCheckCancelled);

            confirmCancelSuccessReadyCheck.To(successReadyCheckState)
                .When(arg => arg == RebootNeededEventNames.CancelAborted);
            confirmCancelSuccessReadyCheck.To(end).When(arg => arg == RebootNeededEventNames.CancelConfirmed)
                .Effect(instance => instance.ReportCancelled());
            
            confirmCancelReboot.To(end).When(arg => arg == RebootNeededEventNames.CancelConfirmed)
            .Effect(instance => instance.ReportCancelled());

            failureReadyCheckState.To(confirmCancelReadyCheck).When(arg => arg == RebootNeededEventNames.ReadyCheckCancelled);
            confirmCancelReadyCheck.To(failureReadyCheckState).When(arg => arg == RebootNeededEventNames.CancelAborted);
            // Unlike the success path, this failure check ends the flow only when it fails, while
            // a success loops back to waitingToStart.
            failureReadyCheckState.To(end).When(arg => arg == RebootNeededEventNames.ReadyCheckFailed)
                .Effect(instance => instance.ReportFailed());
            confirmCancelReadyCheck.To(end).When(arg => arg == RebootNeededEventNames.CancelConfirmed)
                .Effect(instance => instance.ReportCancelled());

        }
    }
}
