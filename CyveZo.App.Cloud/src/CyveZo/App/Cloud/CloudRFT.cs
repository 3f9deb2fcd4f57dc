/*
 * Fetches remote fine-tuning packages for the registered hearing instruments from the cloud agent
 * and reports status changes back to it. Every public method runs its work inside
 * CloudBase.InvokeCloudCall, obtains the agent through GetCloudAgent, and converts the right and
 * left instrument info into cloud data models before calling the agent. Both RFT methods read the
 * instruments from the current registration info. A failed status update made outside the action
 * queue is put on ActionQueue with its arguments so it can be retried later. When that update is
 * replayed from the queue, its failure is rethrown instead.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CyveZo.App.Cloud.Extensions;
using CyveZo.App.Common;
using CyveZo.App.Common.ErrorHandling;
using CyveZo.App.Common.Logging;
using CyveZo.App.Model;
using CyveZo.App.Model.Configuration;
using CyveZo.App.Persistence;
using CyveZo.XPlatform.CloudCommonData;
using CyveZo.XPlatform.CloudCommonData.Models;
using CyveZo.XPlatform.CommonDataFormatAPI;

namespace CyveZo.App.Cloud
{
    internal class CloudRFT : CloudBase, ICloudRFT
    {
        private static readonly ILogger Logger = LogProvider.LogManager.GetLogger<CloudRFT>();

        /// <summary>
        /// Calls that pass no checks of their own need both a registration and ROS consent before
        /// InvokeCloudCall lets them reach the cloud.
        /// </summary>
        internal override CloudCallChecks DefaultChecks => CloudCallChecks.Registered | CloudCallChecks.ROSConsent;

        internal CloudRFT(ICloudManager manager, IPersistenceManager persistenceManager, IHearingModel hearingModel, INetworkMonitor networkMonitor, ConfigurationManager configurationManager, LogManager logManager, IFileSystemAdapter fileSystemAdapter) : base(manager, persistenceManager, hearingModel, networkMonitor, configurationManager, logManager, fileSystemAdapter, "Cloud.CloudManager.OfflineActions.RFT")
        {
        }

        /// <summary>
        /// Retrieves the latest available RFT packages from the cloud.
        /// </summary>
        public Task<List<RFXInfo>> GetRFTDataItemsAsync()
        {
            // The agent returns zero or more packages; each becomes one RFXInfo for the UI.
            return InvokeCloudCall(async () =>
            {
                var cloudAgent = await GetCloudAgent();
                var hiRight = GetCurrentRegistrationInfo().HIRightInfo;
                var hiLeft = GetCurrentRegistrationInfo().HILeftInfo;

                // A side with no registered instrument becomes null, so a monaural fitting sends
                // only one model to the agent.
                var rightDataModel = hiRight?.ToHIDataModel();
                var leftDataModel = hiLeft?.ToHIDataModel();

                var packages = await cloudAgent.GetLatestRemoteFineTuningDataAsync(rightDataModel, leftDataModel);

                var result = new List<RFXInfo>();

                // A null reply from the agent yields an empty list rather than null, so callers
                // can enumerate the result without checking.
                if (packages != null)
                {
                    // Both instrument infos go to every conversion, so each RFXInfo is built from
                    // the package together with the instruments it applies to.
                    result.AddRange(packages.Select(x => x.ToRFTInfo(hiRight, hiLeft)));
                }

                return result;
            });
        }

        public Task<RFXDataInfo> GetRFTDataAsync(string rftId)
        {
            return InvokeCloudCall(async () =>
            {
                // Retriving information about HIs from app
                var appRegistrationInfo = GetCurrentRegistrationInfo();
                var right = appRegistrationInfo.HIRightInfo?.ToHIDataModel();
                var left = appRegistrationInfo.HILeftInfo?.ToHIDataModel();

                var cloudAgent = await GetCloudAgent();
                // The serialization sits inside a lambda, so the JSON is not built at this call
                // but only when the deferred argument is evaluated.
                Logger.Trace("GetRFTDataAsync: Right = '{0}'", new LogArgumentDeferred(() => right != null ? Newtonsoft.Json.JsonConvert.SerializeObject(right) : "(null)"));
                Logger.Trace("GetRFTDataAsync: Left = '{0}'", new LogArgumentDeferred(() => left != null ? Newtonsoft.Json.JsonConvert.SerializeObject(left) : "(null)"));
                string rftPackageData = await cloudAgent.GetRemoteFineTuningPackageAsync(rftId, right, left);

                var rftPackage = new RemoteFineTuningPackage();
                // The raw string is kept in PackageData below, and this parsed copy supplies only
                // the description and the list of contents.
                rftPackage.DeSerializeData(rftPackageData);

                var result = new RFXDataInfo()
                {
                    DispenserMsg = rftPackage.PackageDescription,
                    ID = rftId,
                    PackageData = rftPackageData,
                };

                // Contents are sorted newest first by CreationTime, so Packages[0] is the most
                // recently created entry.
                result.Packages.AddRange(rftPackage.PackageContents.Select(x => x.ToRFTPackageInfo()).OrderByDescending(x => x.CreationTime));
                Logger.Trace("GetRFTDataAsync: Result – {0}", new LogArgumentDeferred(() =>  Newtonsoft.Json.JsonConvert.SerializeObject(result)));

                return result;
            });
        }

        public Task SetRFTStatusAsync(string rftId, RFTStatus status)
        {
            // Uses the instruments registered at this moment and fromQueue false, so a failure is
            // queued for retry rather than thrown to the caller.
            return SetRFTStatusAsync(rftId, status, GetCurrentRegistrationInfo().HIRightInfo, GetCurrentRegistrationInfo().HILeftInfo, false);
        }

        public async Task SetRFTStatusAsync(string rftId, RFTStatus status, HearingInstrumentInfo infoR, HearingInstrumentInfo infoL, bool fromQueue)
        {
            try
            {
                await InvokeCloudCall(async () =>
                {
                    var cloudAgent = await GetCloudAgent();
                    var cloudStatus = status.ToCloudStatus();
                    var rightDataModel = infoR?.ToHIDataModel();
                    var leftDataModel = infoL?.ToHIDataModel();

                    await cloudAgent.UpdateRemoteFineTuningStatusAsync(rftId, cloudStatus, rightDataModel, leftDataModel);
                });
            }
            catch (Exception ex)
            {
                ex.LogException(_logManager, Logger, "CloudManagerExceptionTitleSetCloudStatus");
                // A call replayed from the queue rethrows so the queue learns that it failed,
                // instead of enqueuing a second copy of itself.
                if (fromQueue) throw;
                // The instrument infos captured here are queued along with the call, so a retry
                // reports against the same instruments as the failed attempt.
                ActionQueue.EnqueueSetRFTStatusAsync(SetRFTStatusAsync, rftId, status, infoR, infoL);
            }
        }

        public Task<bool> CanPerfromROSOnGivenHi(HearingInstrumentDataModel hearingInstrument)
        {
            // The method is not async, so this catch sees only exceptions thrown while the task is
            // created; failures inside the cloud call reach the caller through the returned task.
            try
            {
                return InvokeCloudCall(async () =>
                {
                    var cloudAgent = await GetCloudAgent();
                    return await cloudAgent.CanPerformRemoteOptimizationServiceOnGivenHIAsync(hearingInstrument);
                });
            }
            catch (Exception ex)
            {
                ex.LogException(_logManager, Logger, "CloudManagerExceptionTitleSetCloudStatus");
                throw;
            }
        }

        public async Task<List<RemoteFineTuningDataModel>> GetFirstAndLastRFTData(HearingInstrumentDataModel hiRight, HearingInstrumentDataModel hiLeft)
        {
            try
            {
                // Awaiting here lets the catch see failures from the cloud call itself; they are
                // logged and then rethrown unchanged.
                return await InvokeCloudCall(async () =>
                {
                    var cloudAgent = await GetCloudAgent();

                    return await cloudAgent.GetFirstAndLastRemoteFineTuningPackages(hiRight, hiLeft);
                });
            }
            catch (Exception ex)
            {
                ex.LogException(_logManager, Logger, "GetFirstAndLastRemoteFineTuningPackages");
                throw;
            }
        }
    }
}
