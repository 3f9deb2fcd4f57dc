/*
 * Fetches messages for both registered hearing instruments and uploads status changes for a list
 * of messages. UpdateHIMessagesStatus picks one or both instrument models from the given side,
 * builds a status model with the mobile device ID, and passes it to UploadHIMessagesStatusAsync.
 * That method calls the cloud agent. On an exception it logs the error and then either rethrows,
 * when fromQueue is true, or hands itself and the same model to ActionQueue and returns false.
 * DefaultChecks gives the base class the Registered and RFUConsent flags.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common;
using Common.ErrorHandling;
using Common.Logging;
using Model;
using Model.Configuration;
using CyveZo.XPlatform.CloudCommonData.Models;
using Persistence;
using Cloud.Extensions;

namespace Cloud
{
    internal class CloudHIMessage : CloudBase, ICloudHIMessage
    {
        internal override CloudCallChecks DefaultChecks
        {
            get { return CloudCallChecks.Registered | CloudCallChecks.RFUConsent; }
        }

        internal CloudHIMessage(ICloudManager manager, IPersistenceManager persistenceManager, IHearingModel hearingModel, INetworkMonitor networkMonitor, ConfigurationManager configurationManager, LogManager logManager, IFileSystemAdapter fileSystemAdapter)
            : base(manager, persistenceManager, hearingModel, networkMonitor, configurationManager, logManager, fileSystemAdapter, "Cloud.CloudManager.OfflineActions.HIMessage")
        {
        }

        public async System.Threading.Tasks.Task<HIMessageCollection> GetHIMessages()
        {
            // The request always carries both instruments, right first, built by
            // GetHIMessageModel.
            return await InvokeCloudCall(async () => await (await GetCloudAgent()).GetHIMessages(GetHIMessageModel(GetCurrentRegistrationInfo().HIRightModel, GetCurrentRegistrationInfo().HILeftModel)));
        }

        /// <summary>
        /// messageList is sent unchanged; side only decides which instrument models go with it.
        /// </summary>
        public async System.Threading.Tasks.Task<bool> UpdateHIMessagesStatus(List<HIMessage> messageList, MessageSide side)
        {
            List<HearingInstrumentDataModel> hearingInstruments = new List<HearingInstrumentDataModel>();
            var hIRightModel = GetCurrentRegistrationInfo().HIRightModel;
            var hILeftModel = GetCurrentRegistrationInfo().HILeftModel;
            switch (side)
            {
                case MessageSide.Right:
                    hearingInstruments.Add(hIRightModel);
                    break;
                case MessageSide.Left:
                    hearingInstruments.Add(hILeftModel);
                    break;
                // Any side other than Right or Left sends both models, right before left.
                default:
                    hearingInstruments.Add(hIRightModel);
                    hearingInstruments.Add(hILeftModel);
                    break;
            }
            var messageDataModel = new HIMessageStatusUpdateModel
            {
                DeviceID = _manager.MobileDeviceId,
                HearingInstruments = hearingInstruments,
                Messages = messageList,
            };
            // fromQueue keeps its default of false, so a failure started here is queued rather
            // than thrown back to the caller.
            return await UploadHIMessagesStatusAsync(messageDataModel);
        }

        /// <summary>
        /// Returns the agent's result on success, and false after a failure has been logged and
        /// queued.
        /// </summary>
        public async System.Threading.Tasks.Task<bool> UploadHIMessagesStatusAsync(HIMessageStatusUpdateModel messageDataModel, bool fromQueue = false)
        {
            try
            {
                return await InvokeCloudCall(async () =>
                {
                    var cloudAgent = await GetCloudAgent();
                    return await cloudAgent.UpdateHIMessageStatusAsync(messageDataModel);
                });
            }
            catch (Exception ex)
            {
                // The log names the first message's ID, or "<null>" when the model, its message
                // list or its first entry is missing, so logging itself never throws on those
                // nulls.
                ex.LogException(_logManager, Logger, "Failed to get RFU data for id " + (messageDataModel?.Messages?.FirstOrDefault()?.MessageID ?? "<null>"));
                if (fromQueue)
                {
                    // A bare throw keeps the original stack trace for the caller that set
                    // fromQueue.
                    throw;
                }

                // Queues this same method together with the unchanged model, so a later run
                // repeats the identical upload.
                ActionQueue.EnqueueSetHIMessageStatusAsync(UploadHIMessagesStatusAsync, messageDataModel);
            }

            return false;
        }

        /// <summary>
        /// Used by GetHIMessages to build a request that names the mobile device and lists the
        /// right then left instrument.
        /// </summary>
        private HIMessageModel GetHIMessageModel(HearingInstrumentDataModel hiRight, HearingInstrumentDataModel hiLeft)
        {
            return new HIMessageModel
            {
                DeviceID = _manager.MobileDeviceId,
                HearingInstruments = new List<HearingInstrumentDataModel> { hiRight, hiLeft },
            };
        }

        static readonly ILogger Logger = LogProvider.LogManager.GetLogger<CloudHIMessage>();
    }
}
