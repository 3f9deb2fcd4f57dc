using System.Threading.Tasks;

using CyveZo.XPlatform.CloudAgentMobile.Rendezvous.Models;
using CyveZo.XPlatform.CloudCommonData;
using CyveZo.XPlatform.CloudCommonData.ModelData;

namespace Cloud
{
    /// <summary>
    /// Live sessions with the hearing-care professional; the overloads without instrument data fill
    /// it in from the current pair.
    /// </summary>
    public interface ICloudRendezvous
    {
        /// <summary>
        /// Checks if the audiologist is connected to the hearing instrument and the session status is confirmed.
        /// </summary>
        /// <param name="rightHIID">Right hearing instrument id</param>
        /// <param name="rightBTAddress">Right hearing instrument Bluetooth address</param>
        /// <param name="leftHIID">Left hearing instrument id</param>
        /// <param name="leftBTAddress">Left hearing instrument Bluetooth address</param>
        /// <returns></returns>
        Task<HIDataModelCollection> GetLiveAssistanceStatusAsync(
            string rightHIID,
            string rightBTAddress,
            string leftHIID,
            string leftBTAddress);

        /// <summary>
        /// Gets the live assistance status as a string.
        /// </summary>
        /// <param name="rightHIID">Right hearing instrument id</param>
        /// <param name="rightBTAddress">Right hearing instrument Bluetooth address</param>
        /// <param name="leftHIID">Left hearing instrument id</param>
        /// <param name="leftBTAddress">Left hearing instrument Bluetooth address</param>
        /// <returns></returns>
        Task<string> GetLiveAssistanceStatusAsString(
            string rightHIID,
            string rightBTAddress,
            string leftHIID,
            string leftBTAddress);

        /// <summary>
        /// Gets the status of a Rendezvous dispense session
        /// </summary>
        /// <param name="sessionID">Session ID of the Rendezvous dispense session</param>
        /// <param name="rightHI">HIs right hearing instrument details</param>
        /// <param name="leftHI">HIs left hearing instrument details</param>
        /// <returns></returns>
        Task<TeleAudiologySessionStatus> GetLiveAssistanceSessionStatusAsync(
            string sessionID,
            HIDataModel rightHI,
            HIDataModel leftHI);

        /// <summary>
        /// Gets the status of a Rendezvous dispense session
        /// </summary>
        /// <param name="sessionID">Session ID of the Rendezvous dispense session</param>
        /// <returns></returns>
        Task<TeleAudiologySessionStatus> GetLiveAssistanceSessionStatusAsync(string sessionID);

        /// <summary>
        /// Notifies audiologist that the Hi App is connected or disconnected to a pairs of hearing instrument eligible for Rendezvous.
        /// </summary>
        /// <param name="connectionEvent">connection status</param>
        /// <returns></returns>
        Task<TeleAudiologyConnectionEventResponse> NotifyLiveAssistanceConnectionEventAsync(TeleAudiologyConnectionEvent connectionEvent);

        /// <summary>
        /// Notifies audiologist about the connection status of the app for the given session.
        /// </summary>
        /// <param name="sessionId">Session ID of the Rendezvous session</param>
        /// <param name="connectionStatus">connection status</param>
        /// <returns></returns>
        Task<TeleAudiologyConnectionEventResponse> NotifyLiveAssistanceConnectionEventAsync(
            string sessionId,
            TAAppConnectionStatus connectionStatus);

        /// <summary>
        /// Notifies audiologist about the connection status of the app for the given session, with the reason for a rejection.
        /// </summary>
        /// <param name="sessionId">Session ID of the Rendezvous session</param>
        /// <param name="connectionStatus">connection status</param>
        /// <param name="rejectedReasonCode">reason for the rejection</param>
        /// <returns></returns>
        Task<TeleAudiologyConnectionEventResponse> NotifyLiveAssistanceConnectionEventAsync(
            string sessionId,
            TAAppConnectionStatus connectionStatus,
            TAAppRejectedReasonCode rejectedReasonCode);
    }
}
