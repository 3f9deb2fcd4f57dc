using Common.Logging;
using Cloud.Extensions;
using CyveZo.XPlatform.CloudCommonData;
using CyveZo.XPlatform.CloudCommonData.Models;
using CyveZo.XPlatform.CommonDataFormatAPI;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Cloud
{
    /// <summary>
    /// Cloud calls for remote fine-tuning. By default they require registration and ROS consent.
    /// Failed status updates are stored in a persisted queue and sent again later.
    /// </summary>
    internal class CloudRFT : CloudBase, ICloudRFT
    {
        private static readonly ILogger logger = LogProvider.LogManager.GetLogger<CloudRFT>();

        internal override CloudCallChecks DefaultChecks => CloudCallChecks.Registered | CloudCallChecks.ROSConsent;

        internal CloudRFT(CloudManager manager)
            : base(manager)
        {
        }

        internal override void ReInitialize()
        {
            base.ReInitialize();
            // Made here, once the manager holds its persistence. The queue is keyed by this name
            // in persistence, so renaming it loses any entries already stored under the old name.
            ActionQueue = new CloudActionQueue(_manager.PersistenceManager,
                                               "Cloud.CloudManager.OfflineActions.RFT");
        }

        #region Methods

        /// <summary>
        /// Gets list of RFT data items.
        /// These consist of a summary for each RFT dataset without the actual measurement etc.
        /// To get an actual dataset based on an item, use the <see cref="GetRFTDataAsync"/> asynchronous method.
        /// </summary>
        /// <returns></returns>
        public Task<List<RFXInfo>> GetRFTDataItemsAsync()
        {
            return InvokeCloudCall(async () =>
            {
                var agent = await GetCloudAgent();
                var hiRight = CurrentRegistrationInfo.HIRightInfo;
                var hiLeft = CurrentRegistrationInfo.HILeftInfo;

                var dataItems = await agent.GetLatestRemoteFineTuningDataAsync(hiRight?.ToHIDataModel(), hiLeft?.ToHIDataModel());

                var result = new List<RFXInfo>();
                if (dataItems != null)
                {
                    // A null reply from the agent gives an empty list rather than null.
                    result.AddRange(dataItems.Select(x => x.ToRFTInfo(hiRight, hiLeft)));
                }

                return result;
            });
        }


        /// <summary>
        /// Gets an RFT dataset based on a specified RFT identifier.
        /// </summary>
        /// <param name="rftId">RFT identifier</param>
        /// <returns></returns>
        public Task<RFXDataInfo> GetRFTDataAsync(string rftId)
        {
            return InvokeCloudCall(async () =>
            {
                var info = CurrentRegistrationInfo;
                var right = info.HIRightInfo?.ToHIDataModel();
                var left = info.HILeftInfo?.ToHIDataModel();

                var agent = await GetCloudAgent();
                // The trace messages are built by lambdas, so the JSON is only produced when
                // tracing runs.
                logger.Trace("GetRFTDataAsync: Right = '{0}'", () => right != null ? JsonConvert.SerializeObject(right) : "(null)");
                logger.Trace("GetRFTDataAsync: Left = '{0}'", () => left != null ? JsonConvert.SerializeObject(left) : "(null)");

                var data = await agent.GetRemoteFineTuningPackageAsync(rftId, right, left);

                // Unpack the package contents into individual data items
                var unpackedPackage = new RemoteFineTuningPackage();
                // The raw package is unpacked into its description and contents, and is also kept
                // whole in PackageData.
                unpackedPackage.DeSerializeData(data);

                var result = new RFXDataInfo()
                {
                    DispenserMsg = unpackedPackage.PackageDescription,
                    ID = rftId,
                    PackageData = data
                };

                // Order packages by descending time
                result.Packages.AddRange(unpackedPackage.PackageContents.Select(x => x.ToRFTPackageInfo()).OrderByDescending(x => x.CreationTime));

                logger.Trace("GetRFTDataAsync: Result – {0}", () => JsonConvert.SerializeObject(result));
                return result;
            });
        }

        /// <summary>
        /// Sets the status of the RFT item using the patient's current hearing instrument(s).
        /// </summary>
        /// <param name="rftId">RFT identifier</param>
        /// <param name="status">RFT status</param>
        /// <returns></returns>
        public Task SetRFTStatusAsync(string rftId, RFTStatus status)
        {
            var info = CurrentRegistrationInfo;
            // Captures the instruments registered now, so a queued retry reports against these
            // even if the registration changes later.
            return SetRFTStatusAsync(rftId, status, info.HIRightInfo, info.HILeftInfo, false);
        }

        public async Task SetRFTStatusAsync(string rftId, RFTStatus status, HearingInstrumentInfo infoR, HearingInstrumentInfo infoL, bool fromQueue)
        {
            try
            {
                // Awaited inside try so that both check failures and call failures reach the
                // catch.
                await InvokeCloudCall(async () =>
                {
                    var agent = await GetCloudAgent();
                    await agent.UpdateRemoteFineTuningStatusAsync(rftId, status.ToCloudStatus(), infoR?.ToHIDataModel(), infoL?.ToHIDataModel());
                });
            }
            catch (Exception ex)
            {
                ex.LogException(_manager.LogManager, logger, "CloudManagerExceptionTitleSetCloudStatus");

                // A retry coming from the queue rethrows so the queue sees the failure. Enqueueing
                // it again here would duplicate the entry.
                if (fromQueue)
                {
                    throw;
                }

                // A direct caller never sees the failure. The update is queued with this same
                // method as its action, and the queue calls it with fromQueue set.
                ActionQueue.EnqueueSetRFTStatusAsync(SetRFTStatusAsync, rftId, status, infoR, infoL);
            }
        }

        public Task<bool> CanPerfromROSOnGivenHi(HearingInstrumentDataModel hearingInstrument)
        {
            try
            {
                // The task is returned without being awaited, so a failure inside the call skips
                // this catch and is not logged here. The catch only covers exceptions thrown while
                // the call is being started.
                return InvokeCloudCall(async () =>
                {

                    var agent = await GetCloudAgent();
                    return await agent.CanPerformRemoteOptimizationServiceOnGivenHIAsync(hearingInstrument);
                });
            }
            catch (Exception ex)
            {
                ex.LogException(_manager.LogManager, logger, "CloudManagerExceptionTitleSetCloudStatus");
                throw;
            }
        }

        #endregion
    }
}
