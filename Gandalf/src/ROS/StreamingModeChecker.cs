using System.Linq;
using System.Threading.Tasks;
using Common;
using Model;

namespace Gandalf.ROS
{
    /// <summary>
    /// Streaming is active when a connected hearing instrument has a streaming program selected.
    /// </summary>
    public class StreamingModeChecker : IStreamingModeChecker
    {
        public async Task<bool> IsInStreamingModeAsync()
        {
            var hearingSystem = (await Singleton.Get<IHearingModel>()).CurrentHearingSystem;

            return hearingSystem != null && hearingSystem.GetConnectedHearingInstruments().Any(x => x.GetSelectedProgram()?.IsStreamingProgram == true);
        }
    }
}
