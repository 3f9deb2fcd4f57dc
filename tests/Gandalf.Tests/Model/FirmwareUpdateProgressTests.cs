using Model;
using Xunit;

namespace Gandalf.Tests.Model
{
    public class FirmwareUpdateProgressTests
    {
        [Fact]
        public void PhasesShareTheBarByTheirEstimatedTime()
        {
            var helper = new FirmwareUpdateProgressHelper();
            // 12450 bytes take (12450 - 3000) / 945 + 6 = 16 s to write; with 9 s preparing, 19 s
            // completing and 12 s rebooting the whole update is estimated at 56 s.
            helper.Prepare(12450);
            Assert.Equal(FirmwareUpdateManagerFirmwareUpdatePhase.Initialising, helper.FirmwareUpdateProgress.Phase);
            Assert.Equal(56, helper.FirmwareUpdateProgress.EstimatedTimeToComplete);

            helper.UpdatePreparingPhaseProgress(0.5);
            Assert.Equal(0.08, helper.FirmwareUpdateProgress.PercentageCompleted);
            Assert.Equal(52, helper.FirmwareUpdateProgress.EstimatedTimeToComplete);

            // Preparing takes 0.16 of the bar, writing 0.29, completing 0.34, rebooting the rest.
            helper.UpdateRebootingPhaseProgress(0.5);
            Assert.Equal(0.9, helper.FirmwareUpdateProgress.PercentageCompleted, 2);
            Assert.Equal(6, helper.FirmwareUpdateProgress.EstimatedTimeToComplete);

            // Progress never moves back, and ending the update fills the bar.
            helper.UpdatePreparingPhaseProgress(1);
            Assert.Equal(0.9, helper.FirmwareUpdateProgress.PercentageCompleted, 2);
            helper.SetFirmwareUpdatePhase(FirmwareUpdateManagerFirmwareUpdatePhase.Idle);
            Assert.Equal(1.0, helper.FirmwareUpdateProgress.PercentageCompleted);
        }

        [Fact]
        public void CompletingStopsShortOfRebooting()
        {
            var helper = new FirmwareUpdateProgressHelper();
            helper.Prepare(1000);
            for (int i = 0; i < 30; i++)
            {
                helper.UpdateCompletingPhaseProgress();
            }
            // Small images write in the 6 s minimum: weights 0.2, 0.13, 0.41, so rebooting starts at 0.74.
            Assert.True(helper.FirmwareUpdateProgress.PercentageCompleted < 0.74);
        }
    }
}
