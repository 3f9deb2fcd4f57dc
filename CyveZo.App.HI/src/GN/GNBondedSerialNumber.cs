/*
 * Exposes the bonded serial number bytes, accepting only a value of exactly five bytes.
 */
using System.Threading.Tasks;

namespace BLE.HI.GN {
    public class GNBondedSerialNumber : PlatformProperty {

        /// <summary>
        /// Returns null for any other length, including empty or missing data.
        /// </summary>
        public byte[] GetBondedBtSerialNumber() { 
            if ((Data != null) && (Data.Length == 5)) {
                return Data;
            }
            return null;
        }

        /// <summary>
        /// Reads from the device first, so a new five-byte value replaces the cached one.
        /// </summary>
        public async Task<byte[]> ReadBondedBtSerialNumber() {
            await Read();
            return GetBondedBtSerialNumber();
        }
    }
}
