/*
 * Reads the feature value from the device on every call and decodes it as a signed 32-bit integer.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Common.Logging;
using BLE;

namespace BLE.HI.GN
{
    public class GNFeatureSupport : PlatformProperty
	{
        private static readonly ILogger _logger = LogProvider.LogManager.GetLogger<GNFeatureSupport>();

        public async Task<int> GetSupportedFeatures()
        {
            await Read();
            // Anything other than exactly 4 bytes throws instead of defaulting.
            if (Data?.Length == 4)
            {
                // A value with the top bit set comes back negative; for example, bytes 00 00 00 80
                // give int.MinValue on a little-endian host.
                return BitConverter.ToInt32(Data, 0);
            }
            throw new BLEDeviceException(platform.Device, "Didn't get the expected value from feature support");
        }
    }
}
