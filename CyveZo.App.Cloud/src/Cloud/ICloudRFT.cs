/*
 * Lists remote fine-tuning items, fetches one by id, sets its status and checks whether an
 * instrument is eligible. Here RFTStatus resolves to Cloud.RFTStatus, not to the library enum.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using CyveZo.XPlatform.CloudCommonData;
using CyveZo.XPlatform.CloudCommonData.Models;

namespace Cloud
{
    public interface ICloudRFT
    {
        Task<List<RFXInfo>> GetRFTDataItemsAsync();

        Task<RFXDataInfo> GetRFTDataAsync(string rftId);

        Task SetRFTStatusAsync(string rftId, RFTStatus status);

        Task<bool> CanPerfromROSOnGivenHi(HearingInstrumentDataModel hearingInstrument);
    }
}
