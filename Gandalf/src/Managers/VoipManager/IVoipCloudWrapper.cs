/*
 * Declares the cloud calls for a tele-audiology session: status lookup, reports of a call
 * received, accepted, or rejected with a reason code, and cancellation history.
 */
using System.Threading.Tasks;
using CyveZo.XPlatform.CloudCommonData;
using CyveZo.XPlatform.CloudCommonData.ModelData;

namespace Gandalf.Managers.VoipManager
{
    public interface IVoipCloudWrapper
    {
        Task<TeleAudiologySessionStatus> GetSessionStatusAsync(string sessionId);
        Task<bool> ReportCallReceivedAsync(VoipCallInfo callInfo);
        Task<bool> ReportCallAcceptedAsync(VoipCallInfo callInfo);
        Task ReportCallRejectedAsync(VoipCallInfo callInfo, TAAppRejectedReasonCode reasonCode);
        void UpdateCancellationHistory(string sessionId);
    }
}
