/*
 * Does the installation work for the state machine: it applies a firmware package or its restore
 * data through the firmware update manager, turns progress reports into state machine events and
 * reports the outcome to the cloud. PrepareAsync makes one apply call that covers preparing,
 * writing and finishing. Report raises the intermediate events from phase changes, and the call's
 * completion or exception raises the final one. WriteCloudStatusToCloudAsync builds status records
 * from CloudStatus, the current and next package and the firmware error, sends them in order, and
 * drops the flow from the RFU cache once the pair is done.
 */
using Common;
using Common.Logging;
using Common.Statemachine.Model;
using Common.Statemachine.Runtime;
using Gandalf.ROS.Common;
using Model;
using MvvmCross.Platform;
using CyveZo.App.Tracking.Gandalf.Extensions;
using CyveZo.XPlatform.CloudCommonData;
using CyveZo.XPlatform.CloudCommonData.Models;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Cloud;
using Cloud.Extensions;
using RFUStatus = CyveZo.XPlatform.CloudCommonData.RFUStatus;
using Newtonsoft.Json;

namespace Gandalf.ROS.RFU.States
{
    public sealed class RfuInstallation : AbstractRfuInstallation, IProgress<FirmwareUpdateProgress>
    {
        /// <summary>
        /// Receives the analytics events sent when a result is written to the cloud.
        /// </summary>
        private readonly CyveZo.App.Tracking.ITracker _tracker;
        /// <summary>
        /// Last phase seen by Report; events are raised only when a report's phase differs from it.
        /// </summary>
        private FirmwareUpdateManagerFirmwareUpdatePhase updatePhase;
        private static readonly ILogger logger = LogProvider.LogManager.GetLogger<RfuInstallation>();

        public RfuInstallation(global::Common.Statemachine.Model.StateMachine<AbstractRfuInstallation> model, AbstractRfuPageViewModel viewModel, RfuFlow stateData, CyveZo.App.Tracking.ITracker tracker)
            : base(model, viewModel, stateData)
        {
            _tracker = tracker;
        }

        internal static bool SimulateRfuInstallation => false;

        public override async Task PrepareAsync()
        {
            logger.Trace("PrepareAsync entered");

            // This resolution and base.PrepareAsync sit outside the try, so exceptions from them
            // propagate instead of raising a failure event.
            var firmwareUpdateManager = Mvx.GetSingleton<IFirmwareUpdateManager>();
            await base.PrepareAsync();


            try
            {
                // Seeding with PreparingForWrite means reports in that phase raise nothing, while
                // the first Writing report does.
                updatePhase = FirmwareUpdateManagerFirmwareUpdatePhase.PreparingForWrite; //RFU takes a few seconds to prepare

                // Saved before the write starts, so the cached flow already shows the installation
                // as started while the apply call runs.
                StateData.InstallationStarted = true;
                ROSCacheHelper.RfuCache.Save();

                // This instance is the progress sink, so Report drives the preparing, writing and
                // finishingInstall transitions while this call is awaited.
                await firmwareUpdateManager.ApplyFirmwareUpdateAsync(this.CurrentPackage.HearingInstrument.HIID, this.CurrentPackage.UpdateData, this);
                this.CloudStatus = RfuInstallationStatus.Succeeded;
                // FinishingCompleted lets the machine pick the next package's tips or succeeded,
                // depending on NextPackage.
                this.Model.Evaluate(this, "FinishingCompleted");
            }
            catch (FirmwareUpdateException fwEx)
            {
                await Task.Delay(200);
                this.Error = fwEx;
                // The returned name is evaluated as the event, so installing routes it to the
                // Bluetooth, certificate, general or battery failure state when it matches one of
                // those event names.
                var eventName = GetEventNameFromException(fwEx);
                logger.Error(fwEx, "ApplyFirmwareUpdateAsync failed with FirmwareUpdateException, evaluating event '{0}'", eventName);
                this.Model.Evaluate(this, eventName);
            }
            catch (Exception ex)
            {
                await Task.Delay(200);
                this.Error = ex;
                // Any other exception is treated as a general failure.
                var eventName = "Fail";
                logger.Trace(ex, "ApplyFirmwareUpdateAsync failed with general exception, evaluating event '{0}'", eventName);
                this.Model.Evaluate(this, eventName);
            }
        }

        /// <summary>
        /// Builds one cloud status record for a package; the type defaults to Download, so rollback
        /// records must pass Rollback explicitly.
        /// </summary>
        public static RemoteFirmwareUpdateDataModel CreateCloudUpdateModel(RemoteFirmwareUpdateInfo package, RFUStatus status, RemotePackageDataTypeRFU type = RemotePackageDataTypeRFU.Download)
        {
            return new RemoteFirmwareUpdateDataModel()
            {
                RFUID = package.RfuId,
                Status = status,
                RFUType = type,
                HearingInstrument = package.HearingInstrument.ToHIDataModel()
            };
        }

        public override async Task WriteCloudStatusToCloudAsync()
        {
            logger.Trace("WriteCloudStatusToCloudAsync entered");

            // If the installation was aborted do not write a status
            if (CloudStatus == RfuInstallationStatus.Aborted || FirmwareUpdateError != null && FirmwareUpdateError.IdleStatus != FirmwareUpdateManagerFirmwareUpdateIdleStatus.UserCancelled && !CriticalErrorHasOccurred)
            {
                logger.Trace("Installation was aborted, but did not fail");
                StateData.InstallationStarted = false;
                StateData.InstallationAbortedFromBatteryFailure = true;
                ROSCacheHelper.RfuCache.Save();
                return;
            }

            RemotePackageDataTypeRFU type = RemotePackageDataTypeRFU.Download;
            RFUStatus status = RFUStatus.InProgress;
            List<RemoteFirmwareUpdateDataModel> statusUpdates = new List<RemoteFirmwareUpdateDataModel>();
            var cm = await Singleton.Get<ICloudManager>();
            // Only end results can be reported: NotStarted, InProgress and Failing throw, and
            // Aborted never gets here because of the early return above.
            switch (CloudStatus)
            {
                case RfuInstallationStatus.NotStarted:
                    throw new InvalidOperationException("No cloud status to report: Installation has not started");
                case RfuInstallationStatus.InProgress:
                    throw new InvalidOperationException("No cloud status to report: Installation is ongoing");
                case RfuInstallationStatus.Failing:
                    throw new InvalidOperationException("No cloud status to report: Installation is failing");
                case RfuInstallationStatus.Succeeded:
                    status = RFUStatus.Success;
                    _tracker.RFUEvent().FirmwareUpdateInstalled("Success", "Success", "NoFail");
                    break;
                // Recovered yields two records for the current package: its Download record as
                // Failed or RecoveryCanceled, then a Rollback record marked Success below.
                case RfuInstallationStatus.Recovered:
                    // The first GeneralRollback package should be marked as failed
                    statusUpdates.Add(CreateCloudUpdateModel(CurrentPackage, GetCurrentErrorStatus()));
                    status = RFUStatus.Success;
                    type = RemotePackageDataTypeRFU.Rollback;
                    _tracker.RFUEvent().FirmwareUpdateInstalled("Fail", "Fail", "RoolBack");
                    break;
                // Failed yields a Rollback record marked Failed, then a Download record carrying
                // Failed or RecoveryCanceled below; the tracker remark comes from the event name
                // for the stored error.
                case RfuInstallationStatus.Failed:
                    statusUpdates.Add(CreateCloudUpdateModel(CurrentPackage, RFUStatus.Failed, RemotePackageDataTypeRFU.Rollback));
                    if (FirmwareUpdateError != null)
                    {
                        string remarks;
                        string eventName = GetEventNameFromException(FirmwareUpdateError);
                        switch (eventName)
                        {
                            case "BluetoothFail":
                                remarks = "Bluetooth";
                                break;
                            case "CertificateFail":
                                remarks = "Certificate";
                                break;
                            case "BatteryFail":
                                remarks = "HI Battery";
                                break;
                            default:
                                remarks = "Unknown";
                                break;
                        }
                        _tracker.RFUEvent().FirmwareUpdateInstalled("Fail", "Fail", remarks);
                    }
                    else
                    {
                        _tracker.RFUEvent().FirmwareUpdateInstalled("Fail", "Fail", "Unknown");
                    }
                    status = GetCurrentErrorStatus();
                    break;
            }

            // Add the updated package
            statusUpdates.Add(new RemoteFirmwareUpdateDataModel
            {
                RFUID = CurrentPackage.RfuId,
                Status = status,
                RFUType = type,
                HearingInstrument = CurrentPackage.HearingInstrument.ToHIDataModel()
            });

            // If there is another package from the pair and the installation failed, report failed
            if (CloudStatus == RfuInstallationStatus.Failed && NextPackage != null)
            {
                // Always report general rollback as failed 
                statusUpdates.Add(CreateCloudUpdateModel(NextPackage, RFUStatus.Failed, RemotePackageDataTypeRFU.Rollback));

                // Status for generalUpdate is not correct for whatever reason, correct it by using the installation status
                statusUpdates.Add(new RemoteFirmwareUpdateDataModel
                {
                    RFUID = NextPackage.RfuId,
                    Status = status,
                    RFUType = type,
                    HearingInstrument = NextPackage.HearingInstrument.ToHIDataModel()
                });
            }

            // Records are sent one at a time in the order built; e.g. Failed after a user
            // cancellation with a next package sends current Rollback Failed, current Download
            // RecoveryCanceled, next Rollback Failed, next Download RecoveryCanceled. An exception
            // from any send leaves the later records unsent and skips the cache cleanup.
            foreach (RemoteFirmwareUpdateDataModel rfuStatus in statusUpdates)
            {
                logger.Trace("RFU reporting status to cloud – {0}", new LogArgumentDeferred(() => JsonConvert.SerializeObject(rfuStatus)));
                await cm.RFU.UpdateRfuStatusAsync(rfuStatus);
            }

            // If leaving installation with a failure there is no need to install the rest of the packages in this pair
            if (NextPackage == null || CloudStatus == RfuInstallationStatus.Failed || CloudStatus == RfuInstallationStatus.Recovered)
            {
                // The flow stays cached only after a success with a package still to come, so it
                // can continue; otherwise it is removed, and nothing happens if it is no longer in
                // the cache.
                int i = ROSCacheHelper.RfuCache.Items.IndexOf(StateData);
                if (i >= 0)
                {
                    ROSCacheHelper.RfuCache.Items.RemoveAt(i);
                    ROSCacheHelper.RfuCache.Save();//Save Caching
                }
            }

            logger.Trace("Installation finished");
        }

        public override async Task PrepareRollbackAsync()
        {
            logger.Trace("PrepareRollbackAsync entered");

            await base.PrepareRollbackAsync();
            try
            {
                var firmwareUpdateManager = Mvx.GetSingleton<IFirmwareUpdateManager>();
                // Restore progress goes through RestoreProgressReporter, which only updates the
                // display, so no phase events are raised during a rollback.
                await firmwareUpdateManager.ApplyFirmwareUpdateAsync(this.CurrentPackage.HearingInstrument.HIID, this.CurrentPackage.RestoreData, new RestoreProgressReporter(this));
                // RestoreFailed records the rollback outcome on both paths; on failure the error
                // event sends the machine back to a failure state instead of to failed.
                RestoreFailed = false;
                logger.Trace("Restore completed, evaluating event {0}", "RestoreCompleted");
                this.Model.Evaluate(this, "RestoreCompleted");
            }
            catch (FirmwareUpdateException fwEx)
            {
                await Task.Delay(200);
                this.Error = fwEx;
                RestoreFailed = true;
                var eventName = GetEventNameFromException(fwEx);

                logger.Error(fwEx, "ApplyFirmwareUpdateAsync with Restore data failed with FirmwareUpdateException, evaluating event '{0}'", eventName);
                this.Model.Evaluate(this, eventName);
            }
            catch (Exception ex)
            {
                await Task.Delay(200);
                this.Error = ex;
                RestoreFailed = true;
                var eventName = "Fail";
                logger.Error(ex, "ApplyFirmwareUpdateAsync with Restore data failed with general exception, evaluating event '{0}'.", eventName);
                this.Model.Evaluate(this, eventName);
            }
        }

        /// <summary>
        /// Failed unless the stored firmware error is a user cancellation, which maps to
        /// RecoveryCanceled; no error also gives Failed.
        /// </summary>
        private RFUStatus GetCurrentErrorStatus()
        {
            var currentStatus = RFUStatus.Failed;
            if (FirmwareUpdateError != null && FirmwareUpdateError.IdleStatus == FirmwareUpdateManagerFirmwareUpdateIdleStatus.UserCancelled)
            {
                currentStatus = RFUStatus.RecoveryCanceled;
            }
            return currentStatus;
        }

        public void Report(FirmwareUpdateProgress value)
        {
            // With ShowProgress false the whole report is ignored, including the phase check, so
            // PreparingCompleted and WritingCompleted are not raised either.
            if (!ShowProgress) return;
            // The value is scaled by 100 and Convert.ToInt32 rounds ties to the even integer, e.g.
            // 0.125 becomes 12.5 and then 12.
            DisplayProgress(Convert.ToInt32(value.PercentageCompleted * 100), value.EstimatedTimeToComplete);

            // Raise event if updatePhase has changed and do actions
            if (value.Phase != updatePhase)
            {
                // Stored before evaluating, so repeated reports in the same phase raise nothing
                // more; phases other than Writing and Finalizing are only recorded.
                updatePhase = value.Phase;
                switch (value.Phase)
                {
                    case FirmwareUpdateManagerFirmwareUpdatePhase.Writing:
                        // Enough is done to ensure Bluetooth is available
                        this.Model.Evaluate(this, "PreparingCompleted");
                        break;
                    case FirmwareUpdateManagerFirmwareUpdatePhase.Finalizing:
                        this.Model.Evaluate(this, "WritingCompleted");
                        break;
                }
            }
        }

        /// <summary>
        /// Progress sink for rollbacks that forwards display updates to the installation without
        /// the ShowProgress check or any phase tracking.
        /// </summary>
        private class RestoreProgressReporter : IProgress<FirmwareUpdateProgress>
        {
            private readonly RfuInstallation installation;

            public RestoreProgressReporter(RfuInstallation installation)
            {
                this.installation = installation;
            }

            public void Report(FirmwareUpdateProgress value)
            {
                installation.DisplayProgress(Convert.ToInt32(value.PercentageCompleted * 100), value.EstimatedTimeToComplete);
            }
        }
    }
}
