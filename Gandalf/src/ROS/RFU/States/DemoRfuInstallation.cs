/*
 * Runs the RFU installation phases in demo mode, with no real device work. Each phase runs the
 * base step, then moves the shared connection progress value through its own slice of 0–100
 * (prepare 0–20, write 20–80, finish 80–100). It then fires the phase's completion event on the
 * state machine so the next phase starts. The cloud status write only logs a trace.
 */
using System;
using System.Threading.Tasks;
using Common.Logging;
using Common.Statemachine.Runtime;
using Gandalf.ViewModels.EntryFlow.Elements;

namespace Gandalf.ROS.RFU.States
{
    public sealed class DemoRfuInstallation : AbstractRfuInstallation
    {
        private static readonly ILogger logger = LogProvider.LogManager.GetLogger<DemoRfuInstallation>();

        public DemoRfuInstallation(
            global::Common.Statemachine.Model.StateMachine<AbstractRfuInstallation> model,
            AbstractRfuPageViewModel viewModel,
            RfuFlow stateData)
            : base(model, viewModel, stateData)
        {
        }

        public override async Task PrepareAsync()
        {
            await base.PrepareAsync();

            // Simulate progress against the UI
            await SimulateProgressAsync(0, 20, 200, 10);

            // Transition to next phase when done
            Model.Evaluate(this, "PreparingCompleted", true);
        }

        public override async Task WriteAsync()
        {
            await base.WriteAsync();

            // Simulate progress against the UI
            await SimulateProgressAsync(20, 80, 400, 10);

            // Transition to next phase when done
            Model.Evaluate(this, "WritingCompleted", true);
        }

        public override async Task FinishInstallationAsync()
        {
            await base.FinishInstallationAsync();

            // Simulate progress against the UI
            await SimulateProgressAsync(80, 100, 200, 10);

            // Transition to next phase when done
            Model.Evaluate(this, "FinishingCompleted", true);
        }

        /// <summary>
        /// Demo mode sends nothing to the cloud; the call only writes a trace line.
        /// </summary>
        public override async Task WriteCloudStatusToCloudAsync()
        {
            logger.Trace("Demo mode cloud update – i.e. nothing happens");
        }

        /// <summary>
        /// Sets progress to startProgress, then raises it in random steps with a pause between
        /// steps until it reaches maxProgress exactly. If startProgress is already at or above
        /// maxProgress, only the first display happens.
        /// </summary>
        private async Task SimulateProgressAsync(int startProgress, int maxProgress, int delay = 200, int randMaxValue = 10)
        {
            ConnectionProgressViewModel status = ConnectionProgressElement.ConnectionStatus;
            status.Progress = startProgress;
            DisplayProgress(status.Progress, 200);
            status.DisplayProgress = true;
            Random rand = new Random();
            while (status.Progress < maxProgress)
            {
                await Task.Delay(delay);
                // Each step is floor(randMaxValue/2) plus a random value from 0 to randMaxValue-1,
                // so 5 to 14 with the default of 10, capped at the remaining distance. For
                // example, 0→20 might go 0, 12, then 20, because the second step of 5+ is cut to
                // 8. This means the loop never overshoots.
                status.Progress += Convert.ToInt32(Math.Min(Math.Floor((double)randMaxValue / 2) + rand.Next(randMaxValue), maxProgress - status.Progress));
                DisplayProgress(status.Progress, 200);
            }
        }
    }
}
