/*
 * Contract for sending ADL info asynchronously, taking an instrument array and an ADL info array.
 */
using System.Threading.Tasks;
using Model;

namespace Cloud
{
    public interface ICloudADL
    {
        Task SendADLInfoAsync(IHearingInstrument[] hiArray, ADLInfo[] adlInfoArray);
    }
}
