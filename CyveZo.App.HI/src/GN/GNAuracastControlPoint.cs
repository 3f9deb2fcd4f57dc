/*
 * Passes raw Auracast operation bytes to the device and returns the latest response bytes
 * unchanged, tracing both with the device id. No decoding or validation happens here.
 */
using System.Threading.Tasks;
using Common;
using Common.Extensions;
using Common.Logging;

namespace BLE.HI.GN {
    public class GNAuracastControlPoint : PlatformProperty {

        private static readonly ILogger Logger = Common.Logging.LogProvider.LogManager.GetLogger<GNAuracastControlPoint>();

        /// <summary>
        /// Missing or empty data yields an empty array rather than null, so callers can test
        /// Length. The returned array is the copy made by the Data getter.
        /// </summary>
        public byte[] GetAuracastResponse() {
            if (Data == null || Data.Length == 0) {
                Logger.Trace("Auracast response is null on {0}", platform.Device.UUID);
                return new byte[0];
            }

            Logger.Trace("Auracast response is {0} on {1}", Data.ToValueString(), platform.Device.UUID);
            return Data;
        }

        /// <summary>
        /// Writes the operation bytes exactly as given, through the shared write path.
        /// </summary>
        public async Task SetAuracastOperation(byte[] operation) {
            Logger.Trace("Set Auracast operation to {0} on {1}", operation.ToValueString(), platform.Device.UUID);
            await Write(operation);
        }
    }
}
