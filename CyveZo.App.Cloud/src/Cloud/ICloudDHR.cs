using System.Threading.Tasks;
using Model;

namespace Cloud
{
    /// <summary>
    /// Interface used to handle logic for the Device History Records feature
    /// </summary>
    public interface ICloudDHR
    {
        /// <summary>
        /// Sends the device history records to the cloud if the data has not been sent yet
        /// </summary>
        /// <param name="hi">The hearing instrument for that we will send a dhr request</param>
        /// <returns></returns>
        Task SendDeviceHistoryRecordsAsync(IHearingInstrument hi);
    }
}
