/*
 * Defines what a state machine needs to resume an interrupted update. It holds three flags the
 * machine reads: whether a reboot is needed, whether it failed, and whether the instruments ended
 * in normal mode. It also declares setup methods that build each screen, async handlers that wait
 * and then report results, failure reporting and cache cleanup.
 */
using System.Threading.Tasks;
using Common.Statemachine.Model;

namespace Gandalf.ROS.RFU.States
{
    public abstract class AbstractRfuResumeInstance : StateMachineInstance<AbstractRfuResumeInstance>
    {
        /// <summary>
        /// The setter is public, unlike the other two flags, so code outside a subclass can also
        /// change it.
        /// </summary>
        public bool RebootNeeded { get; set; }

        public bool RebootFailed { get; protected set; }

        public bool InNormalMode { get; protected set; }

        public abstract Task SetupAsync();

        public abstract void SetupIntroDisplay();

        public abstract void SetupRebootNeededDisplay();

        public abstract void SetupCancellingDisplay();

        public abstract void DisplayResumeInstallation();

        public abstract void SetupCancellingRebootDisplay();

        public abstract void SetupWaitingForRebootDisplay();

        public abstract Task HandleWaitForRebootAsync();

        public abstract void SetupRebootCompletedDisplay();

        public abstract Task HandleRebootCompletedAsync();

        public abstract void SetupCancellingWaitingForRebootDisplay();

        public abstract void SetupFailedNotWorkingDisplay();

        public abstract void SetupFailedWithWorkingHIsDisplay();

        public abstract Task ReportFailureAsync();

        public abstract void Cleanup();
    }
}
