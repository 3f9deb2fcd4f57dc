/*
 * Saves parsed receiver details for one instrument and returns a boolean result.
 */
using System.Threading.Tasks;
using CyveZo.XPlatform.CloudCommonData.Models;
using CyveZo.XPlatform.HardwareExtensions;

namespace Cloud
{
    public interface ICloudTransducer
    {
        Task<bool> SaveTransducerDetailsAsync(ReceiverParseResult receiverParseResult, HearingInstrumentDataModel model);
    }
}
