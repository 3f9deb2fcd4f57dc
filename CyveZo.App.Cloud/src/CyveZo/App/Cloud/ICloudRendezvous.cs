/*
 * Wraps the live-assistance calls. It offers raw-argument overloads that mirror ICloudAgent and
 * shorter overloads that take only a session id and status, leaving the instrument details to the
 * implementation.
 */
using CyveZo.XPlatform.CloudAgentMobile.Rendezvous.Models;
using CyveZo.XPlatform.CloudCommonData;
using CyveZo.XPlatform.CloudCommonData.ModelData;
using System.Threading.Tasks;

namespace CyveZo.App.Cloud
{
    public interface ICloudRendezvous
    {
        Task<HIDataModelCollection> GetLiveAssistanceStatusAsync(string rightHIID, string rightBTAddress, string leftHIID, string leftBTAddress);

        /// <summary>
        /// Same arguments as GetLiveAssistanceStatusAsync, but the result comes back as a string
        /// instead of an HIDataModelCollection.
        /// </summary>
        Task<string> GetLiveAssistanceStatusAsString(string rightHIID, string rightBTAddress, string leftHIID, string leftBTAddress);

        Task<TeleAudiologySessionStatus> GetLiveAssistanceSessionStatusAsync(string sessionID, HIDataModel rightHI, HIDataModel leftHI);

        /// <summary>
        /// Overload without instrument models, for callers that only hold the session id.
        /// </summary>
        Task<TeleAudiologySessionStatus> GetLiveAssistanceSessionStatusAsync(string sessionID);

        Task<TeleAudiologyConnectionEventResponse> NotifyLiveAssistanceConnectionEventAsync(TeleAudiologyConnectionEvent connectionEvent);

        /// <summary>
        /// Takes a session id and status instead of a prepared TeleAudiologyConnectionEvent.
        /// </summary>
        Task<TeleAudiologyConnectionEventResponse> NotifyLiveAssistanceConnectionEventAsync(string sessionId, TAAppConnectionStatus connectionStatus);

        /// <summary>
        /// Same as the previous overload, with a rejection reason code added for rejected
        /// connections.
        /// </summary>
        Task<TeleAudiologyConnectionEventResponse> NotifyLiveAssistanceConnectionEventAsync(string sessionId, TAAppConnectionStatus connectionStatus, TAAppRejectedReasonCode rejectedReasonCode);
    }
}
