/*
 * Turns remote action-info signals about saving and calibration into local events and tracking
 * calls. MessageReceived deserializes each text payload. When the payload names a known action
 * type, it either forwards calibration progress, with the ear side mapped to a hearing-system
 * configuration, or drives save progress. Save progress is simulated: SaveStarted launches a
 * timer-driven ramp toward 99%, and a later SaveSucceeded or SaveFailed cancels that ramp through
 * the shared token source. On success the remaining gap to 100% is filled in quickly, starting
 * from the last value kept in _progress, before SaveCompleted is raised. Dispose cancels any
 * running ramp.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using MvvmCross.Platform;
using Common.Logging;
using CyveZo.App.Tracking;
using CyveZo.App.Tracking.Gandalf.Events;
using CyveZo.XPlatform.Common;
using Gandalf.OpenTok.SignalProtocol;

namespace Gandalf.OpenTok.RemoteDevice
{
    public class RemoteFittingActionInfoManager : IDisposable
    {
        private static readonly ILogger logger = LogProvider.LogManager.GetLogger<RemoteFittingActionInfoManager>();
        /// <summary>
        /// Shared between the ramp and whatever stops it: SaveStarted replaces it, and
        /// ReportSaveCompletedAsync and Dispose cancel whichever source is current.
        /// </summary>
        private CancellationTokenSource _tokenSource = new CancellationTokenSource();
        /// <summary>
        /// Last percentage emitted by the ramp (0 to 99). CompleteProgressAsync resumes from this
        /// value, which stays 0 if no ramp ever ran.
        /// </summary>
        private int _progress;

        /// <summary>
        /// Resolved from the container on every access, not cached.
        /// </summary>
        private static ITracker _tracker => Mvx.Resolve<ITracker>();

        public event ActionInfoSaveProgressChangedEventHandler SaveProgressChanged;
        public event ActionInfoSaveCompletedEventHandler SaveCompleted;
        public event ActionInfoCalibrationStartedChangedEventHandler CalibrationStartedChanged;
        public event ActionInfoCalibrationInProgressChangedEventHandler CalibrationInProgressChanged;
        public event ActionInfoCalibrationEndedChangedEventHandler CalibrationEndedChanged;

        /// <summary>
        /// Set from outside; a value of exactly 2 doubles the simulated save duration, and any
        /// other value keeps the single-device duration.
        /// </summary>
        public int FoundDevicesCount { get; set; }

        public void MessageReceived(string message)
        {
            var actionInfo = (ActionInfoMessage)BaseSignalDeserializer.DeserializeSignal(DataChannel.ActionInfoMessage, message);
            // Message must be the name of a defined ActionInfoType; any other text only logs a
            // warning and raises no event.
            if (actionInfo.MessageIsActionInfoType)
            {
                logger.Trace("Received ActionInfoMessage: {0}", actionInfo.Message);

                switch (actionInfo.MessageAsActionInfoType)
                {
                    case ActionInfoType.SaveStarted:
                        // A fresh source per save, so a token already cancelled by an earlier save
                        // or by Dispose does not stop the new ramp.
                        _tokenSource = new CancellationTokenSource();
                        _tracker.GetEvent<ILiveAssistanceEvent>().FittingStarted();

                        // Not awaited, so the handler returns at once while the ramp keeps raising
                        // SaveProgressChanged; exceptions from that task are not observed here.
                        GenerateProgressEventsAsync(_tokenSource.Token); // no await.
                        break;
                    case ActionInfoType.SaveSucceeded:
                        _tracker.GetEvent<ILiveAssistanceEvent>().FittingEnded(false);

                        // Also not awaited; on success, SaveCompleted arrives only after the
                        // roughly two-second fill-in has finished.
                        ReportSaveCompletedAsync(true); // no await.
                        break;
                    case ActionInfoType.SaveFailed:
                        _tracker.GetEvent<ILiveAssistanceEvent>().FittingEnded(true);

                        ReportSaveCompletedAsync(false); // no await.
                        break;
                    case ActionInfoType.CalibrationStarted:
                        // Calibration events pass the sender's progress through as a float. An
                        // EarSide outside the four mapped values throws from the mapping helper
                        // before the event is raised.
                        CalibrationStartedChanged?.Invoke(this, new ActionInfoCalibrationStartedChangedEventArgs((float)actionInfo.Progress, EarSideToHearingSystemConfiguration(actionInfo.EarSide)));
                        _tracker.GetEvent<ILiveAssistanceEvent>().CalibrationStarted((float)actionInfo.Progress);
                        break;
                    case ActionInfoType.CalibrationInProgress:
                        CalibrationInProgressChanged?.Invoke(this, new ActionInfoCalibrationInProgressChangedEventArgs((float)actionInfo.Progress, EarSideToHearingSystemConfiguration(actionInfo.EarSide)));
                        _tracker.GetEvent<ILiveAssistanceEvent>().CalibrationInProgress((float)actionInfo.Progress);
                        break;
                    case ActionInfoType.CalibrationSucceeded:
                        CalibrationEndedChanged?.Invoke(this, new ActionInfoCalibrationEndedChangedEventArgs((float)actionInfo.Progress, EarSideToHearingSystemConfiguration(actionInfo.EarSide), true));
                        _tracker.GetEvent<ILiveAssistanceEvent>().CalibrationEnded(true);
                        break;
                    case ActionInfoType.CalibrationFailed:
                        CalibrationEndedChanged?.Invoke(this, new ActionInfoCalibrationEndedChangedEventArgs((float)actionInfo.Progress, EarSideToHearingSystemConfiguration(actionInfo.EarSide), false));
                        _tracker.GetEvent<ILiveAssistanceEvent>().CalibrationEnded(false);
                        break;
                }
            }
            else
            {
                logger.Warn("Received undefined ActionInfoMessage: {0}", actionInfo.Message);
            }
        }

        private async Task ReportSaveCompletedAsync(bool succes)
        {
            _tokenSource.Cancel();

            if (succes)
            {
                await CompleteProgressAsync();
            }

            SaveCompleted?.Invoke(this, new ActionInfoSaveCompletedEventArgs(succes));
        }

        /// <summary>
        /// Example: with one device, waitInterval = 34000 / 99 = 343 ms, so the 100 steps 0..99
        /// take about 34 s; with FoundDevicesCount == 2 it is 68000 / 99 = 686 ms, about 69 s.
        /// Cancellation is checked before each step, so after Cancel the current delay runs out but
        /// no further event is raised.
        /// </summary>
        private async Task GenerateProgressEventsAsync(CancellationToken cancellationToken)
        {
            int progressInterval = 1;
            int endProgressValue = 99;
            int totalWaitTime = 34000;
            int totalWaitTimeForActiveDevices =
                FoundDevicesCount == 2
                    ? totalWaitTime * 2
                    : totalWaitTime; // Multiplied by two to simulate 2 devices being found, which take a longer time to save

            //Calculate the waiting time for each progress interval to estimate if the save operation
            //takes the average time of 34 seconds
            int waitInterval = totalWaitTimeForActiveDevices / endProgressValue;

            //Iterate and emit progress values while the operation is still running and the maximum value has not been reached
            for (int progress = 0; progress <= endProgressValue && !cancellationToken.IsCancellationRequested; progress=progress+progressInterval)
            {
                _progress = progress;
                // Emitted as a fraction, e.g. progress 42 → 0.42, while _progress keeps the raw
                // percentage for the fill-in.
                SaveProgressChanged?.Invoke(this, new ActionInfoSaveProgressChangedEventArgs(_progress / 100d)); // No await, on purpose.
                await Task.Delay(waitInterval);
            }
        }

        /// <summary>
        /// Example: _progress = 40 gives delta 60 and waitInterval = 2000 / 60 = 33 ms. Values
        /// 40..100 (61 events, the current value repeated first) then take about 2 s, followed by a
        /// 667 ms pause. At _progress = 99, 2000 / 1 is capped to 350 ms, giving events 99 and 100
        /// and a 350 ms pause.
        /// </summary>
        private async Task CompleteProgressAsync()
        {
            int completionTime = 2000;
            int minLatency = 350;
            int lastWaitInterval = 700;
            int delta = 100 - _progress;

            if (delta <= 0)
            {
                return;
            }

            // Calculate latencies for last bit
            int waitInterval = completionTime / delta;
            // Math.Min caps each step at 350 ms when only a few percent remain.
            waitInterval = Math.Min(waitInterval, minLatency);

            // Fill in the gap last 2 seconds
            for (int i = _progress; i <= 100; i++)
            {
                SaveProgressChanged?.Invoke(this, new ActionInfoSaveProgressChangedEventArgs((float)i / 100));
                await Task.Delay(waitInterval);
            }

            // Wait briefly before closing it
            await Task.Delay(Math.Max(lastWaitInterval - waitInterval, 0));
        }

        /// <summary>
        /// Only cancels the ramp; event handlers stay attached.
        /// </summary>
        public void Dispose()
        {
            _tokenSource?.Cancel();
        }

        #region Event args
        public delegate void ActionInfoSaveProgressChangedEventHandler(object source, ActionInfoSaveProgressChangedEventArgs e);
        /// <summary>
        /// Progress is a fraction from 0 to 1, not a percentage.
        /// </summary>
        public class ActionInfoSaveProgressChangedEventArgs : EventArgs
        {
            public double Progress { get; set; }
            public ActionInfoSaveProgressChangedEventArgs(double progress) { Progress = progress; }
        }

        public delegate void ActionInfoSaveCompletedEventHandler(object source, ActionInfoSaveCompletedEventArgs e);
        public class ActionInfoSaveCompletedEventArgs : EventArgs
        {
            public bool Success { get; set; }
            public ActionInfoSaveCompletedEventArgs(bool succes) { Success = succes; }
        }

        public delegate void ActionInfoCalibrationStartedChangedEventHandler(object source, ActionInfoCalibrationStartedChangedEventArgs e);
        public class ActionInfoCalibrationStartedChangedEventArgs : EventArgs
        {
            public float StartValue { get; set; }
            public Model.HearingSystemConfiguration HearingSystemConfiguration { get; set; }
            public ActionInfoCalibrationStartedChangedEventArgs(float startValue, Model.HearingSystemConfiguration hearingSystemConfiguration) { StartValue = startValue; HearingSystemConfiguration = hearingSystemConfiguration; }
        }

        public delegate void ActionInfoCalibrationInProgressChangedEventHandler(object source, ActionInfoCalibrationInProgressChangedEventArgs e);
        public class ActionInfoCalibrationInProgressChangedEventArgs : EventArgs
        {
            public float CalibrationProgress { get; set; }
            public Model.HearingSystemConfiguration HearingSystemConfiguration { get; set; }
            public ActionInfoCalibrationInProgressChangedEventArgs(float calibrationProgress, Model.HearingSystemConfiguration hearingSystemConfiguration) { CalibrationProgress = calibrationProgress; HearingSystemConfiguration = hearingSystemConfiguration; }
        }

        public delegate void ActionInfoCalibrationEndedChangedEventHandler(object source, ActionInfoCalibrationEndedChangedEventArgs e);
        public class ActionInfoCalibrationEndedChangedEventArgs : EventArgs
        {
            public float EndValue { get; set; }
            public Model.HearingSystemConfiguration HearingSystemConfiguration { get; set; }
            public bool Success { get; set; }
            public ActionInfoCalibrationEndedChangedEventArgs(float endValue, Model.HearingSystemConfiguration hearingSystemConfiguration, bool success) { EndValue = endValue; HearingSystemConfiguration = hearingSystemConfiguration; Success = success; }
        }
        #endregion

        /// <summary>
        /// Left, Right and Both map to BTELeft, BTERight and BTEStereo, None maps to None, and any
        /// other value throws NotImplementedException.
        /// </summary>
        private Model.HearingSystemConfiguration EarSideToHearingSystemConfiguration(EarSide earSide)
        {
            switch (earSide)
            {
                case EarSide.None:
                    return Model.HearingSystemConfiguration.None;
                case EarSide.Left:
                    return Model.HearingSystemConfiguration.BTELeft;
                case EarSide.Right:
                    return Model.HearingSystemConfiguration.BTERight;
                case EarSide.Both:
                    return Model.HearingSystemConfiguration.BTEStereo;
                default:
                    throw new NotImplementedException();
            }

        }
    }
}
