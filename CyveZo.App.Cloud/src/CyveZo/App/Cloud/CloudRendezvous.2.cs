/*
 * Passes live assistance calls to the cloud agent, each wrapped in InvokeCloudCall from the base
 * class. Hearing instrument models are either supplied by the caller or built from
 * CurrentRegistrationInfo. The connection-event overloads form a chain: the status-only form adds
 * a NIL rejected reason, the next builds a TeleAudiologyConnectionEvent from the device id and the
 * registered instruments, and the last sends it. Calls run with DefaultChecks unless they pass
 * their own; both status lookups by instrument ID pass NoChecks.
 */
using System;
using System.Threading.Tasks;
using Common.Logging;
using Cloud.Extensions;
using CyveZo.XPlatform.CloudAgentMobile.Rendezvous.Models;
using CyveZo.XPlatform.CloudCommonData;
using CyveZo.XPlatform.CloudCommonData.ModelData;
using CyveZo.XPlatform.Common;

namespace Cloud
{
    internal class CloudRendezvous : CloudBase, ICloudRendezvous
    {
        private static readonly ILogger logger = LogProvider.LogManager.GetLogger<CloudRendezvous>();

        /// <summary>
        /// Used by every InvokeCloudCall here that passes no checks of its own.
        /// </summary>
        internal override CloudCallChecks DefaultChecks => CloudCallChecks.AllowDemoMode;

        internal CloudRendezvous(CloudManager manager)
            : base(manager)
        {
        }

        #region Methods

        public Task<HIDataModelCollection> GetLiveAssistanceStatusAsync(string rightHIID,
                                                                      string rightBTAddress,
                                                                      string leftHIID,
                                                                      string leftBTAddress)
        {
            // Passing NoChecks replaces DefaultChecks for this call only.
            return InvokeCloudCall(async () => await (await GetCloudAgent()).GetLiveAssistanceStatusAsync(rightHIID,
                                                                                                          rightBTAddress,
                                                                                                          leftHIID,
                                                                                                          leftBTAddress),
                                   CloudCallChecks.NoChecks);
        }

        public Task<string> GetLiveAssistanceStatusAsString(string rightHIID,
                                                            string rightBTAddress,
                                                            string leftHIID,
                                                            string leftBTAddress)
        {
            return InvokeCloudCall(async () => {
                var result = await (await GetCloudAgent()).GetLiveAssistanceStatusAsync(rightHIID, rightBTAddress, leftHIID, leftBTAddress);
                // Each side is matched by HIID in the returned list. With no match, the
                // null-conditional yields null, which interpolates as empty text, e.g. "Left HI LA
                // :  \t Right HI LA : True".
                return $"Left HI LA : {result.HIs.Find(x => x.HIID == leftHIID)?.IsLAEnabled} \t Right HI LA : {result.HIs.Find(x => x.HIID == rightHIID)?.IsLAEnabled}";
            }, CloudCallChecks.NoChecks);
        }

        public Task<TeleAudiologySessionStatus> GetLiveAssistanceSessionStatusAsync(string sessionID,
                                                                                  HIDataModel rightHI,
                                                                                  HIDataModel leftHI)
        {
            return InvokeCloudCall(async () => await (await GetCloudAgent()).GetLiveAssistanceSessionStatusAsync(sessionID,
                                                                                                               rightHI,
                                                                                                               leftHI));
        }

        public Task<TeleAudiologySessionStatus> GetLiveAssistanceSessionStatusAsync(string sessionID)
        {
            return InvokeCloudCall(async () =>
            {
                // An unregistered side gives null through the null-conditional, so the agent gets
                // null for that ear instead of an exception here.
                var rightDataModel = CurrentRegistrationInfo.HIRightInfo?.ToRendezvousHIDataModel();
                var leftDataModel = CurrentRegistrationInfo.HILeftInfo?.ToRendezvousHIDataModel();

                return await (await GetCloudAgent()).GetLiveAssistanceSessionStatusAsync(sessionID,
                                                                                           rightDataModel,
                                                                                           leftDataModel);
            });
        }

        public Task<TeleAudiologyConnectionEventResponse> NotifyLiveAssistanceConnectionEventAsync(string sessionId,
                                                                                                  TAAppConnectionStatus connectionStatus)
        {
            return InvokeCloudCall(async () =>
            {
                // This outer InvokeCloudCall wraps an overload whose own call chain also goes
                // through InvokeCloudCall, so the request passes through it more than once.
                return await NotifyLiveAssistanceConnectionEventAsync(sessionId, connectionStatus, TAAppRejectedReasonCode.NIL);
            });
        }

        public Task<TeleAudiologyConnectionEventResponse> NotifyLiveAssistanceConnectionEventAsync(string sessionId,
                                                                                                  TAAppConnectionStatus connectionStatus,
                                                                                                  TAAppRejectedReasonCode rejectedReasonCode)
        {
            // Built before InvokeCloudCall runs, so the registration info is read and converted
            // even if the call later fails its checks. Every entry in HearingInstrumentInfos is
            // converted in order, with no null filtering.
            var hearingInstruments = new System.Collections.Generic.List<HIDataModel>();
            foreach (var info in CurrentRegistrationInfo.HearingInstrumentInfos)
            {
                hearingInstruments.Add(info.ToRendezvousHIDataModel());
            }

            // MobileDeviceId is read from the manager at build time, so the event carries the id
            // current at that moment.
            var connectionEvent = new TeleAudiologyConnectionEvent
            {
                DeviceID = _manager.MobileDeviceId,
                SessionID = sessionId,
                Status = connectionStatus,
                HearingInstruments = hearingInstruments,
                RejectedReason = rejectedReasonCode
            };

            // The captured event is sent through the overload below, which runs its own
            // InvokeCloudCall inside this one.
            return InvokeCloudCall(async () =>
            {
                return await NotifyLiveAssistanceConnectionEventAsync(connectionEvent);
            });
        }

        public Task<TeleAudiologyConnectionEventResponse> NotifyLiveAssistanceConnectionEventAsync(TeleAudiologyConnectionEvent connectionEvent)
        {
            return InvokeCloudCall(async () =>
            {
                return await (await GetCloudAgent()).NotifyLiveAssistanceConnectionEventAsync(connectionEvent);
            });
        }

        #endregion
    }
}
