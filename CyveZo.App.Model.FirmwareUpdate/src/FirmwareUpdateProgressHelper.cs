/*
 * Turns firmware update steps into one progress fraction and a countdown of seconds. Prepare
 * estimates each phase's duration from the byte count, turns those durations into each phase's
 * share of the bar and resets progress. Callers then report phase changes and per-phase progress,
 * which UpdateProgress maps onto that phase's slice and clamps so the bar only moves forward. The
 * result is published through OnProgressChanged only when the snapshot changes by value. One
 * stopwatch times the whole run for logging and the other times writing.
 */
using Common;
using Common.Logging;
using System.Diagnostics;
using LogProvider = Common.Logging.LogProvider;
using Math = System.Math;

namespace Model
{
    internal class FirmwareUpdateProgressHelper
    {
        #region Logging

        private static readonly ILogger logger = LogProvider.LogManager.GetLogger<FirmwareUpdateProgressHelper>();

        #endregion Logging

        #region Private Constants

        private const int PreparingEstimatedDuration = 9;
        private const int CompletingEstimatedDuration = 19;
        private const int WritingMinimumDuration = 6;
        private const int RebootingEstimatedDuration = 12; //take into account that 8 sec is for HI to go to Connecting mode and the last 4 sec are for the connection to happen

        private const int MinimumNbOfBytesToWrite = 3000; // Documentation says that writing takes min 6 sec when data smaller than 3000 bytes is written
        private const int AverageBytesPerSecondWritten = 945;
        /// <summary>
        /// The writing stopwatch restarts when the WritingCertificate phase is set and drives the
        /// remaining-time estimate in UpdateWritingPhaseProgress.
        /// </summary>
        private Stopwatch totalTimeStopWatch = new Stopwatch();
        private Stopwatch writingTimeStopWatch = new Stopwatch();

        #endregion

        #region Events

        public delegate void ProgressChanged(FirmwareUpdateProgress firmwareUpdateProgress);

        public event ProgressChanged OnProgressChanged;

        #endregion Events

        #region Private fields

        private FirmwareUpdateProgress firmwareUpdateProgress = new FirmwareUpdateProgress(FirmwareUpdateManagerFirmwareUpdatePhase.Idle, FirmwareUpdateGlobals.ProgressMax, 0);

        /// <summary>
        /// Set by Prepare: each weight is a phase's share of the whole bar, and the offset
        /// properties add them up in phase order.
        /// </summary>
        private int writingEstimatedDuration;
        private int totalEstimatedDuration;

        private double preparingPhaseWeight;
        private double writingPhaseWeight;
        private double completingPhaseWeight;
        private double rebootingPhaseWeight;

        #endregion Private fields

        #region Private Properties
        private double PreparingPhaseOffset
        {
            get
            {
                return FirmwareUpdateGlobals.ProgressMin;
            }
        }

        /// <summary>
        /// Each offset is where a phase's slice begins, so weights 0.06, 0.73, 0.13 and 0.08 start
        /// writing, completing and rebooting at 0.06, 0.79 and 0.92.
        /// </summary>
        private double WritingPhaseOffset
        {
            get
            {
                return PreparingPhaseOffset + preparingPhaseWeight;
            }
        }

        private double CompletingPhaseOffset
        {
            get
            {
                return WritingPhaseOffset + writingPhaseWeight;
            }
        }

        private double RebootingPhaseOffset
        {
            get
            {
                return CompletingPhaseOffset + completingPhaseWeight;
            }
        }
        #endregion Private Properties

        #region Public Properties

        public FirmwareUpdateProgress FirmwareUpdateProgress
        {
            get
            {
                return firmwareUpdateProgress;
            }

            private set
            {
                // The log call runs before assignment, so it records the outgoing snapshot.
                if (value != firmwareUpdateProgress)
                {
                    LogTotalTimeAndProgress();
                    firmwareUpdateProgress = value;
                    if (OnProgressChanged != null)
                    {
                        OnProgressChanged(this.FirmwareUpdateProgress);
                    }
                }
            }
        }

        #endregion Public Properties

        #region Public Methods

        /// <summary>
        /// Must run before the Update methods, since weights and total estimate are zero until
        /// then. For 100000 bytes, writing is 97000 / 945 + 6 = 108 s by integer division, the
        /// total is 9 + 108 + 19 + 12 = 148 s, and the weights round to 0.06, 0.73 and 0.13.
        /// </summary>
        public void Prepare(int totalNbOfBytesToWrite)
        {
            logger.Debug("Prepare TotalNbOfBytesToWrite: {0}", totalNbOfBytesToWrite);
            writingEstimatedDuration = CalculateWritingEstimatedDuration(totalNbOfBytesToWrite);
            totalEstimatedDuration = PreparingEstimatedDuration + writingEstimatedDuration + CompletingEstimatedDuration + RebootingEstimatedDuration;
            logger.Debug(" - Estimated Durations: Preparing {0}s, Writing {1}s, Completing {2}s, Rebooting: {3}s, Total: {4}s",
                PreparingEstimatedDuration, writingEstimatedDuration, CompletingEstimatedDuration, RebootingEstimatedDuration, totalEstimatedDuration);
            preparingPhaseWeight = Math.Round(((double)PreparingEstimatedDuration / totalEstimatedDuration), 2);
            writingPhaseWeight = Math.Round(((double)writingEstimatedDuration / totalEstimatedDuration), 2);
            completingPhaseWeight = Math.Round(((double)CompletingEstimatedDuration / totalEstimatedDuration), 2);
            // Rebooting takes the remainder so the four rounded weights sum to one; for 148 s that
            // is 0.08.
            rebootingPhaseWeight = 1 - preparingPhaseWeight - writingPhaseWeight - completingPhaseWeight;
            logger.Debug(" - Phase Weights: Preparing {0}%, Writing {1}%, Completing {2}%, Rebooting: {3}%",
                (int)(preparingPhaseWeight * 100), (int)(writingPhaseWeight * 100), (int)(completingPhaseWeight * 100), (int)(rebootingPhaseWeight * 100));

            ResetProgress();
        }

        public void SetFirmwareUpdatePhase(FirmwareUpdateManagerFirmwareUpdatePhase firmwareUpdatePhase, bool updateProgress = true)
        {
            logger.Trace("FirmwareUpdateProgressHelper SetFirmwareUpdatePhase: {0}", firmwareUpdatePhase);
            // The property returns a struct copy, so the copy is changed and assigned back through
            // the setter, which raises the event.
            var progress = FirmwareUpdateProgress;
            progress.Phase = firmwareUpdatePhase;
            FirmwareUpdateProgress = progress;

            if (firmwareUpdatePhase == FirmwareUpdateManagerFirmwareUpdatePhase.WritingCertificate)
            {
                writingTimeStopWatch.Restart();
            }

            if (firmwareUpdatePhase == FirmwareUpdateManagerFirmwareUpdatePhase.Idle && updateProgress)
            {
                // make sure we are at 100% in case times to update progress where off
                UpdateProgress(1, 0);
            }
        }

        /// <summary>
        /// With 0.5 and a 148 s total this reports 0.03 and 148 - 4 = 144 s, because Math.Round
        /// takes 4.5 to the even 4.
        /// </summary>
        public void UpdatePreparingPhaseProgress(double preparingPercentageCompleted)
        {
            UpdateProgress(PreparingPhaseOffset + preparingPhaseWeight * preparingPercentageCompleted,
                totalEstimatedDuration - (int)Math.Round(PreparingEstimatedDuration * preparingPercentageCompleted, 0));
        }

        public void UpdateWritingPhaseProgress(int nbOfBlocksWritten, int totalNbOfBlocksToWrite, int totalNbOfBytesWritten, int totalNbOfBytesToWrite)
        {
            // Projects the remaining writing time from seconds per byte so far: after 10 s with
            // 9450 of 94500 bytes this gives 10 / 9450 * 85050 = 90 s, plus 19 + 12 s for the
            // later phases.
            var timeSpentOnWriting = writingTimeStopWatch.ElapsedMilliseconds / 1000.0;
            var estimatedTimeToCompleteWriting = (int)Math.Round((timeSpentOnWriting / totalNbOfBytesWritten) * (totalNbOfBytesToWrite - totalNbOfBytesWritten), 0);
            logger.Debug("nbOfBlocksWritten: {0} totalNbOfBytesWritten: {1} totalNbOfBlocksToWrite: {2} totalNbOfBytesToWrite {3}" +
                " timeSpentOnWriting: {4} estimatedTimeToCompleteWriting: {5}",
                nbOfBlocksWritten, totalNbOfBytesWritten, totalNbOfBlocksToWrite, totalNbOfBytesToWrite, timeSpentOnWriting, estimatedTimeToCompleteWriting);

            var estimatedTimeToComplete = estimatedTimeToCompleteWriting + CompletingEstimatedDuration + RebootingEstimatedDuration;

            // workaround in case estimated time to write was bigger than actual time
            if (estimatedTimeToComplete >= FirmwareUpdateProgress.EstimatedTimeToComplete)
            {
                // Keeps the countdown falling by one to five seconds per call: with a previous 130
                // s, the 121 s above falls more than 5 s below it and is reported as 125 s.
                estimatedTimeToComplete = FirmwareUpdateProgress.EstimatedTimeToComplete - 1;
            }
            else if (estimatedTimeToComplete < FirmwareUpdateProgress.EstimatedTimeToComplete - 5)
            {
                estimatedTimeToComplete = FirmwareUpdateProgress.EstimatedTimeToComplete - 5;
            }

            // 0.06 + 9450 / 94500 * 0.73 = 0.133, stored as 0.13 after rounding in UpdateProgress.
            UpdateProgress(WritingPhaseOffset + ((double)totalNbOfBytesWritten / totalNbOfBytesToWrite) * writingPhaseWeight, estimatedTimeToComplete);
        }

        public void UpdateCompletingPhaseProgress()
        {
            // Each call nudges the bar by a tenth of the completing weight, and only while it
            // stays below the rebooting offset, so this phase never fills its slice.
            var completingMaxTip = (completingPhaseWeight / 10.0);
            if (FirmwareUpdateProgress.PercentageCompleted + completingMaxTip < RebootingPhaseOffset)
            {
                var percentageCompleted = FirmwareUpdateProgress.PercentageCompleted + completingMaxTip;
                // This is the fraction of the completing slice still left: from 0.79 with weight
                // 0.13, 0.803 leaves 0.9, giving 0.9 * 19 = 17 s plus 12 s.
                var completingPercentageCompleted = ((completingPhaseWeight - (percentageCompleted - CompletingPhaseOffset)) / completingPhaseWeight);
                var estimatedTimeToComplete = (int)Math.Round(completingPercentageCompleted * CompletingEstimatedDuration, 0);
                UpdateProgress(percentageCompleted, estimatedTimeToComplete + RebootingEstimatedDuration);
            }
        }

        public void UpdateRebootingPhaseProgress(double connectingPercentageComplete)
        {
            // At 0.5 this reports 0.92 + 0.5 * 0.08 = 0.96 and 6 s left.
            int estimatedTimeToComplete = (int)Math.Round((1 - connectingPercentageComplete) * RebootingEstimatedDuration, 0);
            UpdateProgress(RebootingPhaseOffset + connectingPercentageComplete * rebootingPhaseWeight, estimatedTimeToComplete);
        }
        #endregion Public Methods

        #region Private Methods

        private void LogTotalTimeAndProgress()
        {
            var totalTime = new System.TimeSpan(0, 0, 0, 0, (int)totalTimeStopWatch.ElapsedMilliseconds);
            string displayTime = totalTime.ToString(@"mm\:ss\.fff");
            logger.Debug("FirmwareUpdateProgressHelper TotalTime: {0} Progress: {1}", displayTime, FirmwareUpdateProgress);
        }

        private int CalculateWritingEstimatedDuration(int totalNbOfBytesToWrite)
        {
            // Sizes up to 3000 bytes get the 6 s minimum; each further full 945 bytes adds a
            // second.
            return ((Math.Max(totalNbOfBytesToWrite, MinimumNbOfBytesToWrite) - MinimumNbOfBytesToWrite) / AverageBytesPerSecondWritten) + WritingMinimumDuration;
        }

        private void ResetProgress()
        {
            totalTimeStopWatch.Restart();
            FirmwareUpdateProgress = new FirmwareUpdateProgress()
            {
                Phase = FirmwareUpdateManagerFirmwareUpdatePhase.Initialising,
                PercentageCompleted = FirmwareUpdateGlobals.ProgressMin,
                EstimatedTimeToComplete = totalEstimatedDuration
            };
        }

        private void UpdateProgress(double percentageCompleted, int estimatedTimeToComplete)
        {
            // Rounding happens before the comparisons, so very small changes can leave the
            // snapshot equal and raise no event.
            percentageCompleted = Math.Round(percentageCompleted, 2);
            if (percentageCompleted < FirmwareUpdateGlobals.ProgressMin)
            {
                percentageCompleted = FirmwareUpdateGlobals.ProgressMin;
            }

            if (percentageCompleted > FirmwareUpdateGlobals.ProgressMax)
            {
                percentageCompleted = FirmwareUpdateGlobals.ProgressMax;
            }

            // Only ResetProgress can lower the fraction; every other update keeps at least the
            // current value.
            if (percentageCompleted < FirmwareUpdateProgress.PercentageCompleted)
            {
                percentageCompleted = FirmwareUpdateProgress.PercentageCompleted;
            }

            if (estimatedTimeToComplete < 0)
            {
                estimatedTimeToComplete = 0;
            }

            logger.Trace("UpdateProgress percentageCompleted: {0} estimatedTimeToComplete: {1}", (int)(percentageCompleted * 100), estimatedTimeToComplete);

            var progress = FirmwareUpdateProgress;
            progress.PercentageCompleted = percentageCompleted;
            progress.EstimatedTimeToComplete = estimatedTimeToComplete;

            FirmwareUpdateProgress = progress;
        }
        #endregion Private Methods
    }
}
