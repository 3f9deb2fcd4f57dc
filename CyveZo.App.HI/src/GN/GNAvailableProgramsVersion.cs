/*
 * Decodes four data bytes into a 32-bit programs version, which is 0 when the length differs, and
 * formats it as hex.
 */
using System;

namespace BLE.HI.GN {
    public class GNAvailableProgramsVersion : PlatformProperty {

        public uint GetAvailableProgramsVersion() {
            if (Data != null && Data.Length == 4) {
                return BitConverter.ToUInt32(Data, 0);
            }
            return 0;
        }

        /// <summary>
        /// Prints eight uppercase hex digits, for example 255 becomes "0x000000FF".
        /// </summary>
        public override string ToString() => $"0x{GetAvailableProgramsVersion():X8}";
    }
}
