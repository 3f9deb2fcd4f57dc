/*
 * Writes a self-fitting state as a two-byte command, the state followed by a zero byte, without
 * waiting for a reply.
 */
using System.Threading.Tasks;

namespace BLE.HI.GN
{
    public class GNSelfFittingState : PlatformProperty
    {
        public Task SetSelfFittingState(byte state)
        {
            return Write(new byte[] { state, 0 });
        }
    }
}
