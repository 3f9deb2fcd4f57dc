namespace CyveZo.App.Cloud
{
    using Common;
    using Common.ErrorHandling;
    using Common.Extensions;
    using Common.Logging;
    using Extensions;
    using Model;
    using Model.Configuration;
    using Persistence;
    using CyveZo.XPlatform.CloudCommonData;
    using CyveZo.XPlatform.CloudCommonData.Models;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    
    /// <summary>
    /// Cloud calls for remote firmware updates. Every call goes through InvokeCloudCall with the
    /// checks in DefaultChecks, and offline status updates are queued under the RFU offline-actions
    /// key passed to the base.
    /// </summary>
    internal class CloudRFU : CloudBase, ICloudRFU
    {
        private static readonly ILogger Logger = LogProvider.LogManager.GetLogger<CloudRFU>();

        #region Constructor
        internal CloudRFU(ICloudManager manager, IPersistenceManager persistenceManager, IHearingModel hearingModel, INetworkMonitor networkMonitor, ConfigurationManager configurationManager, LogManager logManager, IFileSystemAdapter fileSystemAdapter)
            : base(manager, persistenceManager, hearingModel, networkMonitor, configurationManager, logManager, fileSystemAdapter, "Cloud.CloudManager.OfflineActions.RFU")
        { }
        #endregion

        #region Abstract
        internal override CloudCallChecks DefaultChecks
        {
            // Both flags apply to every call here, so a device that is not registered or has no
            // RFU consent is refused before any cloud request is made.
            get { return CloudCallChecks.Registered | CloudCallChecks.RFUConsent; }
        }
        #endregion

        #region IRFU

        /// <summary>
        /// Gets the current RFU status.
        /// </summary>
        /// <returns>The <see cref="RemoteFirmwareUpdateDataModel"/>.</returns>
        /// <exception cref="ArgumentException">error Cloud error.</exception>
        /// <exception cref="InvalidOperationException">Device info is null.</exception>
        /// <exception cref="RegistrationNotFoundException">There was a problem with the registration.</exception>
        /// <exception cref="NoDevicesConnectedException">No devices connected</exception>
        /// <exception cref="CloudAgentCommunicationException">Communication error.</exception>
        /// <exception cref="CloudCheckException">Secure connection required.</exception>
        /// <exception cref="CloudCheckException">Signed in required.</exception>
        /// <exception cref="CloudCheckException">Device name is null</exception>
        /// <exception cref="CloudCheckException">Internet is required.</exception>
        public Task<List<RemoteFirmwareUpdateDataModel>> GetRfuStatusAsync()
        {
            return InvokeCloudCall(async () =>
                {
                    var agent = await GetCloudAgent();
                    // Either side may be null when only one instrument is registered; the
                    // null-conditional passes null for that side rather than throwing.
                    return await agent.GetRfuStatusAsync(
                        GetCurrentRegistrationInfo().HIRightInfo?.ToHIDataModel(),
                        GetCurrentRegistrationInfo().HILeftInfo?.ToHIDataModel(),
                        _manager.MobileDeviceId);
                });
        }

        /// <summary>
        /// Gets an RFU data.
        /// </summary>
        /// <param name="rfuId">The RFU Id.</param>
        /// <param name="hiRight">The right HI info object.</param>
        /// <param name="hiLeft">The left HI info object.</param>
        /// <returns>The RFU data <see cref="RemoteFirmwareUpdateInfo" />.</returns>
        /// <exception cref="ArgumentException">error Cloud error.</exception>
        /// <exception cref="InvalidOperationException">Device info is null.</exception>
        /// <exception cref="RegistrationNotFoundException">There was a problem with the registration.</exception>
        /// <exception cref="NoDevicesConnectedException">No devices connected</exception>
        /// <exception cref="CloudAgentCommunicationException">Communication error.</exception>
        /// <exception cref="CloudCheckException">Secure connection required.</exception>
        /// <exception cref="CloudCheckException">Signed in required.</exception>
        /// <exception cref="CloudCheckException">Device name is null</exception>
        /// <exception cref="CloudCheckException">Internet is required.</exception>
        public Task<RemoteFirmwareUpdateInfo> GetRfuDataAsync(string rfuId, HearingInstrumentInfo hiRight, HearingInstrumentInfo hiLeft)
        {
            return InvokeCloudCall(async () =>
                {
                    var agent = await GetCloudAgent();
                    // The cloud result may leave out the firmware version or the instrument, so
                    // the local data fills those gaps below.
                    var rfu = (await agent.GetRfuDataAsync(rfuId, hiRight?.ToHIDataModel(), hiLeft?.ToHIDataModel())).ToInfo();
                    if (rfu.FirmwareVersion == null)
                    {
                        // The right instrument takes priority. The left is used only when the
                        // right is null or has no firmware version.
                        rfu.FirmwareVersion = hiRight?.FirmwareVersion ?? hiLeft?.FirmwareVersion;
                    }
                    if (rfu.HearingInstrument == null)
                    {
                        // If both hiRight and hiLeft are null, HearingInstrument stays null.
                        rfu.HearingInstrument = hiRight ?? hiLeft;
                    }
                    return rfu;
                });
        }

        #pragma warning disable RCS1046 // Asynchronous method name should end with Async.
        /// <summary>
        /// Updates the RFU status.
        /// </summary>
        /// <param name="newStatus">The new RFU status.</param>
        /// <param name="fromQueue">Indicates if this came from the queue.</param>
        /// <returns>If update was successful.</returns>
        /// <exception cref="ArgumentException">error Cloud error.</exception>
        /// <exception cref="InvalidOperationException">Device info is null.</exception>
        /// <exception cref="RegistrationNotFoundException">There was a problem with the registration.</exception>
        /// <exception cref="NoDevicesConnectedException">No devices connected</exception>
        /// <exception cref="CloudAgentCommunicationException">Communication error.</exception>
        /// <exception cref="CloudCheckException">Secure connection required.</exception>
        /// <exception cref="CloudCheckException">Signed in required.</exception>
        /// <exception cref="CloudCheckException">Device name is null</exception>
        /// <exception cref="CloudCheckException">Internet is required.</exception>
        public async Task<bool> UpdateRfuStatusAsync(RemoteFirmwareUpdateDataModel newStatus, bool fromQueue = false)
        {
            // A failure here does not reach the caller. It is logged and queued for retry, and the
            // method returns false.
            try
            {
                return await InvokeCloudCall(async () =>
                    {
                        var agent = await GetCloudAgent();
                        return await agent.UpdateRfuStatusAsync(newStatus);
                    });
            }
            catch (Exception ex)
            {
                ex.LogException(_logManager, Logger, "Failed to get RFU data for id " + (newStatus?.RFUID ?? "<null>"));
                // When a queued retry fails, the exception is rethrown so the queue sees the
                // failure. Re-enqueueing from here would add a duplicate entry for each failed
                // retry.
                if (fromQueue)
                {
                    throw;
                }
                // The method passes itself as the retry callback. The queue calls it back with
                // fromQueue set to true, which gives the rethrow path above.
                ActionQueue.EnqueueUpdateRfuStatusAsync(UpdateRfuStatusAsync, newStatus);
            }
            // This is reached only after a failure that was queued. False means the status was not
            // confirmed yet, not that it was rejected.
            return false;
        }
        #pragma warning restore RCS1046 // Asynchronous method name should end with Async.

        /// <summary>
        /// Get Release notes.
        /// </summary>
        /// <param name="firmwareVersion">Firmware version for new firmware.</param>
        /// <returns><see cref="RFUReleaseNotesDataModel"/></returns>
        /// <exception cref="ArgumentException">error Cloud error.</exception>
        /// <exception cref="InvalidOperationException">Device info is null.</exception>
        /// <exception cref="RegistrationNotFoundException">There was a problem with the registration.</exception>
        /// <exception cref="NoDevicesConnectedException">No devices connected</exception>
        /// <exception cref="CloudAgentCommunicationException">Communication error.</exception>
        /// <exception cref="CloudCheckException">Secure connection required.</exception>
        /// <exception cref="CloudCheckException">Signed in required.</exception>
        /// <exception cref="CloudCheckException">Device name is null</exception>
        /// <exception cref="CloudCheckException">Internet is required.</exception>
        public Task<List<RFUReleaseNotesDataModel>> GetRFUReleaseNotesAsync(string firmwareVersion)
        {
            return InvokeCloudCall(async () =>
            {
                var rightDataModel = GetCurrentRegistrationInfo().HIRightInfo?.ToHIDataModel();
                var leftDataModel = GetCurrentRegistrationInfo().HILeftInfo?.ToHIDataModel();
                var agent = await GetCloudAgent();

                // DeviceInfo is dereferenced without a null check, so registration info without
                // DeviceInfo throws inside the cloud call.
                return await agent.GetRFUReleaseNotesAsync(GetCurrentRegistrationInfo().DeviceInfo.UILanguage, firmwareVersion, rightDataModel, leftDataModel);
            });
        }
        #endregion
    }
}
