/*
 * Wraps the cloud agent's live assistance (rendezvous) calls: querying whether live assistance is
 * enabled, querying a session's status and reporting connection events for a session. Each method
 * runs inside InvokeCloudCall; the status queries pass NoChecks, and the rest use the class
 * default that allows demo mode. Overloads without explicit instrument data build rendezvous
 * models from the current registration info. The connection-event overloads chain down to the
 * single method that calls the agent.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using CyveZo.App.Cloud.Extensions;
using CyveZo.App.Common;
using CyveZo.App.Common.ErrorHandling;
using CyveZo.App.Common.Logging;
using CyveZo.App.Model;
using CyveZo.App.Model.Configuration;
using CyveZo.App.Persistence;
using CyveZo.XPlatform.CloudAgentMobile.Rendezvous.Models;
using CyveZo.XPlatform.CloudCommonData;
using CyveZo.XPlatform.CloudCommonData.ModelData;

namespace CyveZo.App.Cloud
{
    internal class CloudRendezvous : CloudBase, ICloudRendezvous
    {
        private static readonly ILogger Logger = LogProvider.LogManager.GetLogger<CloudRendezvous>();

        /// <summary>
        /// Demo mode is allowed by default, unlike the RFT calls, which need a registration.
        /// </summary>
        internal override CloudCallChecks DefaultChecks => CloudCallChecks.AllowDemoMode;

        internal CloudRendezvous(ICloudManager manager, IPersistenceManager persistenceManager, IHearingModel hearingModel, INetworkMonitor networkMonitor, ConfigurationManager configurationManager, LogManager logManager, IFileSystemAdapter fileSystemAdapter) : base(manager, persistenceManager, hearingModel, networkMonitor, configurationManager, logManager, fileSystemAdapter)
        {
        }

        public Task<HIDataModelCollection> GetLiveAssistanceStatusAsync(string rightHIID, string rightBTAddress, string leftHIID, string leftBTAddress)
        {
            // NoChecks overrides the default, so this query isn't gated by InvokeCloudCall; the
            // caller supplies raw IDs and Bluetooth addresses.
            return InvokeCloudCall(async () => {
                var cloudAgent = await GetCloudAgent();
                return await cloudAgent.GetLiveAssistanceStatusAsync(rightHIID, rightBTAddress, leftHIID, leftBTAddress);
            }, CloudCallChecks.NoChecks);
        }


        public Task<string> GetLiveAssistanceStatusAsString(string rightHIID, string rightBTAddress, string leftHIID, string leftBTAddress)
        {
            return InvokeCloudCall(async () =>
            {
                var cloudAgent = await GetCloudAgent();
                var status =  await cloudAgent.GetLiveAssistanceStatusAsync(rightHIID, rightBTAddress, leftHIID, leftBTAddress);

                // An instrument missing from the reply shows as an empty value, because a null in
                // an interpolated string renders as nothing; e.g. "Left HI LA : True \t Right HI
                // LA : ".
                return $"Left HI LA : {status.HIs.Find(x => x.HIID == leftHIID)?.IsLAEnabled} \t Right HI LA : {status.HIs.Find(x => x.HIID == rightHIID)?.IsLAEnabled}";


            }, CloudCallChecks.NoChecks);
        }

        public Task<TeleAudiologySessionStatus> GetLiveAssistanceSessionStatusAsync(string sessionID, HIDataModel rightHI, HIDataModel leftHI)
        {
            return InvokeCloudCall(async () =>
            {
                var cloudAgent = await GetCloudAgent();
                return await cloudAgent.GetLiveAssistanceSessionStatusAsync(sessionID, rightHI, leftHI);
            });
        }

        public Task<TeleAudiologySessionStatus> GetLiveAssistanceSessionStatusAsync(string sessionID)
        {
            return InvokeCloudCall(async () =>
            {
                // A side without a registered instrument is sent as null.
                var rightDataModel = GetCurrentRegistrationInfo().HIRightInfo?.ToRendezvousHIDataModel();
                var leftDataModel = GetCurrentRegistrationInfo().HILeftInfo?.ToRendezvousHIDataModel();
                var cloudAgent = await GetCloudAgent();
                return await cloudAgent.GetLiveAssistanceSessionStatusAsync(sessionID, rightDataModel, leftDataModel);
            });
        }

        public Task<TeleAudiologyConnectionEventResponse> NotifyLiveAssistanceConnectionEventAsync(string sessionId, TAAppConnectionStatus connectionStatus)
        {
            return InvokeCloudCall(async () =>
            {
                // Uses TAAppRejectedReasonCode.Unknown as the reason when the caller gives none.
                return await NotifyLiveAssistanceConnectionEventAsync(sessionId, connectionStatus, TAAppRejectedReasonCode.Unknown);
            });
        }

        public Task<TeleAudiologyConnectionEventResponse> NotifyLiveAssistanceConnectionEventAsync(string sessionId, TAAppConnectionStatus connectionStatus, TAAppRejectedReasonCode rejectedReasonCode)
        {
            // One model is added per instrument in the registration info, so a binaural
            // registration reports both instruments.
            var hearingInstrumentInfos = new List<HIDataModel>();
            foreach (var info in GetCurrentRegistrationInfo().HearingInstrumentInfos)
            {
                hearingInstrumentInfos.Add(info.ToRendezvousHIDataModel());
            }

            // The event is built when the method is called, outside InvokeCloudCall, so it
            // reflects the registration info and device ID as they are at that moment.
            var connectionEvent = new TeleAudiologyConnectionEvent
            {
                DeviceID = _manager.MobileDeviceId,
                SessionID = sessionId,
                Status = connectionStatus,
                HearingInstruments = hearingInstrumentInfos,
                RejectedReason = rejectedReasonCode
            };

            // Each overload wraps its step in InvokeCloudCall, so the default checks run again at
            // every level of the chain.
            return InvokeCloudCall(async () =>
            {
                return await NotifyLiveAssistanceConnectionEventAsync(connectionEvent);
            });
        }

        public Task<TeleAudiologyConnectionEventResponse> NotifyLiveAssistanceConnectionEventAsync(TeleAudiologyConnectionEvent connectionEvent)
        {
            return InvokeCloudCall(async () =>
            {
                var cloudAgent = await GetCloudAgent();
                // The only overload that contacts the agent; the others all end here with a fully
                // built event.
                return await cloudAgent.NotifyLiveAssistanceConnectionEventAsync(connectionEvent);
            });
        }
    }
}
