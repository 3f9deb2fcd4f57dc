/*
 * Reads the current noise level as a signed 16-bit value from a fresh two-byte read.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using BLE;

namespace BLE.HI.GN
{
    public class GNGetNoiseLevel : PlatformProperty
    {
        public async Task<int> ReadNoiseLevel()
        {
            await Read();
            var readBytes = Data;
            if (readBytes != null && readBytes.Length == 2)
            {
                return BitConverter.ToInt16(readBytes, 0);
            }
            // No data or any other length throws BLEDeviceException instead of returning a
            // default.
            throw new BLEDeviceException(platform.Device, "Didn't get the expected value from noise level");
        }
    }
}
