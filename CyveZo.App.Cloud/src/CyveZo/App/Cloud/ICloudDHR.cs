using CyveZo.App.Model;
using System.Threading.Tasks;

namespace CyveZo.App.Cloud
{
    /// <summary>
    /// HIPPA compliance
    /// <para> Cloud manager should be decommissioned </para>
    /// </summary>
    public interface ICloudDHR
    {
        /// <summary>
        /// Takes a single instrument, so a caller with two instruments calls this once per side.
        /// </summary>
        Task SendDeviceHistoryRecordsAsync(IHearingInstrument hearingInstrument);
        
        /// <summary>
        /// Returns the raw record bytes for one instrument.
        /// </summary>
        Task<byte[]> ReadDeviceHistoryRecordsDataAsync(IHearingInstrument hearingInstrument);
    }
}
