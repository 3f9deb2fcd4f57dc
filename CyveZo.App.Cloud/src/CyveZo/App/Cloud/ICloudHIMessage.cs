using System.Collections.Generic;
using System.Threading.Tasks;

using CyveZo.XPlatform.CloudCommonData.Models;

namespace Cloud
{
    /// <summary>
    /// HIPPA compliance
    /// <para> Cloud manager should be decommissioned </para>
    /// </summary>
    public interface ICloudHIMessage
    {
        Task<HIMessageCollection> GetHIMessages();

        Task<bool> UpdateHIMessagesStatus(List<HIMessage> messageList, MessageSide side);

        /// <summary>
        /// fromQueue lets a caller mark an upload that is being replayed from a queue.
        /// </summary>
        Task<bool> UploadHIMessagesStatusAsync(HIMessageStatusUpdateModel messageDataModel, bool fromQueue = false);
    }
}
