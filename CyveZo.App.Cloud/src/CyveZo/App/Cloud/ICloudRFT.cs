/*
 * Reads remote fine-tuning items and their data by id, sets their status, checks whether an
 * instrument supports the service, and fetches the first and last packages for a pair of
 * instruments.
 */
using System.Collections.Generic;
using CyveZo.XPlatform.CloudCommonData.Models;
using System.Threading.Tasks;

namespace CyveZo.App.Cloud
{
    /// <summary>
    /// HIPPA compliance
    /// <para> Cloud manager should be decommissioned </para>
    /// </summary>
    public interface ICloudRFT
    {
        Task<List<RFXInfo>> GetRFTDataItemsAsync();

        Task<RFXDataInfo> GetRFTDataAsync(string rftId);

        /// <summary>
        /// RFTStatus resolves to the enum in this namespace (values 300–306), not the
        /// CloudCommonData type that ICloudAgent uses.
        /// </summary>
        Task SetRFTStatusAsync(string rftId, RFTStatus status);

        /// <summary>
        /// The method name is spelled "Perfrom"; callers must use it as it stands.
        /// </summary>
        Task<bool> CanPerfromROSOnGivenHi(HearingInstrumentDataModel hearingInstrument);   
        
        Task<List<RemoteFineTuningDataModel>> GetFirstAndLastRFTData(HearingInstrumentDataModel hiRight, HearingInstrumentDataModel hiLeft);    
    }
}
