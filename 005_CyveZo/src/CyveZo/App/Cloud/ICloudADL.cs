using System.Threading.Tasks;
using CyveZo.App.Model;

namespace CyveZo.App.Cloud
{
    /// <summary>
    /// Sends ADL info for hearing instruments to the service.
    /// </summary>
    public interface ICloudADL
    {
        Task SendADLInfoAsync(IHearingInstrument[] hiArray, ADLInfo[] adlInfoArray);
    }
}
