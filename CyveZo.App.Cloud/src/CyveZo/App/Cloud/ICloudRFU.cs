/*
 * Lists remote firmware update status, reads one update by id for a pair of instruments, writes
 * back a status, and fetches release notes for a firmware version.
 */
using System.Collections.Generic;

using CyveZo.XPlatform.CloudCommonData;
using CyveZo.XPlatform.CloudCommonData.Models;

using System.Threading.Tasks;

namespace CyveZo.App.Cloud
{
    /// <summary>
    /// HIPPA compliance
    /// <para> Cloud manager should be decommissioned </para>
    /// </summary>
    public interface ICloudRFU
    {
        Task<List<RemoteFirmwareUpdateDataModel>> GetRfuStatusAsync();

        /// <summary>
        /// Takes HearingInstrumentInfo rather than the HearingInstrumentDataModel used by
        /// ICloudAgent.
        /// </summary>
        Task<RemoteFirmwareUpdateInfo> GetRfuDataAsync(string rfuId, HearingInstrumentInfo hiRight, HearingInstrumentInfo hiLeft);

        /// <summary>
        /// fromQueue defaults to false, so ordinary callers can omit it.
        /// </summary>
        Task<bool> UpdateRfuStatusAsync(RemoteFirmwareUpdateDataModel newStatus, bool fromQueue = false);

        Task<List<RFUReleaseNotesDataModel>> GetRFUReleaseNotesAsync(string firmwareVersion);
    }
}
