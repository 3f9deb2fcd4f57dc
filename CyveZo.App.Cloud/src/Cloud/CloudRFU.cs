using Cloud.Extensions;
using Common.Logging;
using CyveZo.XPlatform.CloudCommonData;
using CyveZo.XPlatform.CloudCommonData.Models;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Cloud
{
    /// <summary>
    /// Cloud implementation of Remote Firmware Update
    /// </summary>
    internal class CloudRFU : CloudBase, ICloudRFU
    {
        /// <summary>
        /// Shared by all instances; the per-call manager log is passed separately when logging
        /// failures.
        /// </summary>
        static readonly ILogger logger = LogProvider.LogManager.GetLogger<CloudRFU>();

        /// <summary>
        /// Every call from this class needs both a registered app and consent to remote firmware
        /// update unless a call overrides the checks.
        /// </summary>
        internal override CloudCallChecks DefaultChecks { get { return CloudCallChecks.Registered | CloudCallChecks.RFUConsent; } }

        internal CloudRFU(CloudManager manager)
            : base(manager)
        {
        }

        internal override void ReInitialize()
        {
            base.ReInitialize();
            // Made here, once the manager holds its persistence. The queue persists under its own
            // key, so RFU status updates that fail offline survive restarts apart from other queues.
            this.ActionQueue = new CloudActionQueue(this._manager.PersistenceManager, "Cloud.CloudManager.OfflineActions.RFU");
        }

        /// <summary>
        /// Retrive a list of RFU status for a both HIs
        /// Even if one side has the app registered or is paired 
        /// </summary>
        /// <returns>List of RFU status else null</returns>
        public Task<List<RemoteFirmwareUpdateDataModel>> GetRfuStatusAsync()
        {
            return this.InvokeCloudCall(
                async () =>
                {
                    ICloudAgent cloudAgent = await this.GetCloudAgent();
                    // Either side may be null when only one instrument is registered or paired;
                    // both are passed and the cloud decides per side.
                    return await cloudAgent.GetRfuStatusAsync(
                        this.CurrentRegistrationInfo.HIRightInfo?.ToHIDataModel(),
                        this.CurrentRegistrationInfo.HILeftInfo?.ToHIDataModel(),
                        this._manager.MobileDeviceId);
                }
            );
        }

        /// <summary>
        /// Retrieve the RFU data for the given RFU id
        /// </summary>
        /// <returns>RFU data</returns>
        public Task<RemoteFirmwareUpdateInfo> GetRfuDataAsync(
            string rfuId,
            HearingInstrumentInfo hiRight,
            HearingInstrumentInfo hiLeft)
        {
            return this.InvokeCloudCall(
              async () =>
              {
                  ICloudAgent cloudAgent = await this.GetCloudAgent();
                  // Here the instruments come from the caller, not the current registration, so
                  // data can be fetched for a device other than the registered pair.
                  RemoteFirmwareUpdateInfo rfuInfo = (await cloudAgent.GetRfuDataAsync(
                      rfuId,
                      hiRight?.ToHIDataModel(),
                      hiLeft?.ToHIDataModel()))
                      .ToInfo();

                  // RFU info get do not contain the current fitting sw version, so the app should add it before sending to the UI.
                  if (rfuInfo.FirmwareVersion == null)
                  {
                      // Right is preferred over left; if neither side is given, the version stays
                      // null.
                      rfuInfo.FirmwareVersion = hiRight?.FirmwareVersion ?? hiLeft?.FirmwareVersion;
                  }

                  if (rfuInfo.HearingInstrument == null)
                  {
                      // Same right-first rule; the returned info then refers to one instrument
                      // even when both were passed.
                      rfuInfo.HearingInstrument = hiRight ?? hiLeft;
                  }
                  return rfuInfo;
              });
        }

        /// <summary>
        /// Update RFU status for a given HI
        /// </summary>
        /// <param name="newStatus">RFU status</param>
        /// <param name="fromQueue">True when called from the offline action queue; failures are then rethrown instead of queued</param>
        /// <returns>True if success, else False</returns>
        public async Task<bool> UpdateRfuStatusAsync(RemoteFirmwareUpdateDataModel newStatus, bool fromQueue = false)
        {
            // Failures are caught here so callers outside the queue get false rather than an
            // exception.
            try
            {
                return await this.InvokeCloudCall(
                    async () =>
                    {
                        ICloudAgent cloudAgent = await this.GetCloudAgent();
                        return await cloudAgent.UpdateRfuStatusAsync(
                            newStatus);
                    }
                );
            }
            catch (Exception ex)
            {
                ex.LogException(
                    this._manager.LogManager,
                    logger,
                    $"Failed to get RFU data for id {newStatus?.RFUID ?? "<null>"}");
                // Rethrowing from a queued replay lets the queue see the failure instead of this
                // call enqueuing a second copy of the same action.
                if (fromQueue)
                {
                    throw;
                }
                // The method itself is queued as the replay action; on replay it runs with
                // fromQueue set to true.
                this.ActionQueue.EnqueueUpdateRfuStatusAsync(this.UpdateRfuStatusAsync, newStatus);
            }
            // no connection shall not break the call graph, so we return false here
            return false;
        }

        /// <summary>
        /// Uses the registered instruments and the device UI language, so notes come back in the
        /// app's language for the current pair.
        /// </summary>
        public Task<List<RFUReleaseNotesDataModel>> GetRFUReleaseNotesAsync(
            string firmwareVersion)
        {
            return this.InvokeCloudCall(
                async () =>
                {
                    var rightDataModel = this.CurrentRegistrationInfo.HIRightInfo?.ToHIDataModel();
                    var leftDataModel = this.CurrentRegistrationInfo.HILeftInfo?.ToHIDataModel();

                    var cloudAgent = await this.GetCloudAgent();
                    return await cloudAgent.GetRFUReleaseNotesAsync(
                        this.CurrentRegistrationInfo.DeviceInfo.UILanguage,
                        firmwareVersion,
                        rightDataModel,
                        leftDataModel);
                }
            );
        }
    }
}
