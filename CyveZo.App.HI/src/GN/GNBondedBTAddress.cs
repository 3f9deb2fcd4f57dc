/*
 * Exposes the bonded Bluetooth address bytes, accepting only a value of exactly seven bytes.
 */
using System.Threading.Tasks;

namespace BLE.HI.GN {
    public class GNBondedBTAddress : PlatformProperty {

        /// <summary>
        /// Returns null for any other length, including empty or missing data.
        /// </summary>
        public byte[] GetBondedBtAddress() {
            if ((Data != null) && (Data.Length == 7)) {
                return Data;
            }
            return null;
        }

        /// <summary>
        /// Reads from the device first, so a new seven-byte value replaces the cached one.
        /// </summary>
        public async Task<byte[]> ReadBondedBtAddress() {
            await Read();
            return GetBondedBtAddress();
        }
    }
}
