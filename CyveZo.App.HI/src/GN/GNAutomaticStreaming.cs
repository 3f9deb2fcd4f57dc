/*
 * Stores a one-byte on/off flag for automatic streaming, with a cached getter, a refreshing read
 * and a setter.
 */
using System;
using System.Threading.Tasks;

namespace BLE.HI.GN {
    public class GNAutomaticStreaming : PlatformProperty {

        /// <summary>
        /// True only when Data is exactly one byte equal to 1. Any other byte value or length reads
        /// as false.
        /// </summary>
        public bool GetGNAutomaticStreaming() => (Data != null) && (Data.Length == 1) && (Data[0] == 1);

        /// <summary>
        /// Refreshes Data from the device first, so the result reflects the current device value.
        /// </summary>
        public async Task<bool> ReadGNAutomaticStreaming() {
            await Read();
            return GetGNAutomaticStreaming();
        }

        public async Task SetGNAutomaticStreaming(bool enabled) {
            var b = new byte[1];

            b[0] = (byte) (enabled ? 1 : 0);
            await Write(b);
        }
    }
}
