/*
 * The firmware-update area. It lists statuses, fetches one update for a right and a left
 * instrument, reports a new status and gets the release notes for a firmware version.
 * UpdateRfuStatusAsync defaults fromQueue to false.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using CyveZo.XPlatform.CloudCommonData;
using CyveZo.XPlatform.CloudCommonData.Models;

namespace Cloud
{
    public interface ICloudRFU
    {
        Task<List<RemoteFirmwareUpdateDataModel>> GetRfuStatusAsync();

        Task<RemoteFirmwareUpdateInfo> GetRfuDataAsync(string rfuId, HearingInstrumentInfo hiRight, HearingInstrumentInfo hiLeft);

        Task<bool> UpdateRfuStatusAsync(RemoteFirmwareUpdateDataModel newStatus, bool fromQueue = false);

        Task<List<RFUReleaseNotesDataModel>> GetRFUReleaseNotesAsync(string firmwareVersion);
    }
}
