/*
 * Reads and writes a one-byte sticky volume-control switch.
 */
using System;
using System.Threading.Tasks;
using Common.Logging;

namespace BLE.HI.GN
{
    public class GNEnableStickyVC : PlatformProperty
    {
        public async Task<bool> GetStickyVC()
        {
            await Read();
            // Reads fresh; only a first byte of exactly 1 counts as enabled, so 2 or no data give
            // false.
            return Data != null && Data.Length > 0 && Data[0] == 1;
        }

        public async Task SetStickyVC(bool enable)
        {
            byte[] b = new byte[1];
            b[0] = (byte)(enable ? 1 : 0);
            await Write(b);
        }
    }
}
