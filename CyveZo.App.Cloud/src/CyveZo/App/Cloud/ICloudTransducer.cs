using CyveZo.XPlatform.CloudCommonData.Models;
using CyveZo.XPlatform.HardwareExtensions;
using System.Threading.Tasks;

namespace CyveZo.App.Cloud
{
    /// <summary>
    /// HIPPA compliance
    /// <para> Cloud manager should be decommissioned </para>
    /// </summary>
    public interface ICloudTransducer
    {
        /// <summary>
        /// Takes a parsed receiver result together with the instrument it belongs to.
        /// </summary>
        Task<bool> SaveTransducerDetailsAsync(ReceiverParseResult receiverParseResult, HearingInstrumentDataModel model);
    }
}
