using System.Threading.Tasks;

namespace CyveZo.App.HI.GN
{
    /// <summary>
    /// Writes the state followed by a zero byte.
    /// </summary>
    public class GNSelfFittingState : Platform.PlatformProperty
    {
        public Task SetSelfFittingState(byte state)
        {
            return Write(new byte[] { state, 0 });
        }
    }
}
