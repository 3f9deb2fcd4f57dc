/*
 * Reads and writes a single-byte vent setting kept in the first byte of the property data, and
 * logs each access with the device id.
 */
using System.Threading.Tasks;
using Common.Logging;

namespace BLE.HI.GN {
    public class GNActiveVent : PlatformProperty {

        private static readonly ILogger logger = Common.Logging.LogProvider.LogManager.GetLogger<GNActiveVent>();

        /// <summary>
        /// Returns 0 when Data is missing or empty. Any bytes after the first are ignored.
        /// </summary>
        public byte GetActiveVent() {
            if (Data != null && Data.Length > 0) {
                logger.Trace("Get Active Vent is {0} on {1}", Data[0], platform.Device.UUID);
                return Data[0];
            }
            return 0;
        }

        public async Task SetActiveVent(byte activeVent) {
            logger.Trace("Set Active Vent to {0} on {1}", activeVent, platform.Device.UUID);

            // The buffer takes the characteristic's declared size, or 1 when the characteristic is
            // not described. Only byte 0 is set, and any further bytes stay zero.
            var data = new byte[platform.ServerDescription.LookupCharacteristicsByUUID(UUID)?.Size ?? 1];
            data[0] = activeVent;
            await Write(data);
        }

        public override string ToString() => GetActiveVent().ToString();

        /// <summary>
        /// Any nonzero vent byte counts as active, and missing data counts as inactive.
        /// </summary>
        public bool ActiveVentStatus => GetActiveVent() != 0;
    }
}
