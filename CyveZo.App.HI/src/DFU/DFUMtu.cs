/*
 * Reads the property, then decodes its first two bytes little-endian as an MTU, returning 23
 * whenever the decoded value is zero.
 */
using System.Threading.Tasks;
using CyveZo.App.HI.Platform;

namespace CyveZo.App.HI.DFU
{
    public class DFUMtu : PlatformProperty
    {
        public async Task<ushort> ReadMTU()
        {
            await Read();
            ushort val = (ushort)(Data[1] << 8 | Data[0]);
            if (val == 0)
                val = 23;
            return val;
        }
    }
}
