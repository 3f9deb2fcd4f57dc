/*
 * Interprets the property's two data bytes as a 16-bit flag word. Bits 0 and 1 say whether tapping
 * changes the program or handles calls, and bits 8 and 9 say whether those two settings may be
 * changed. Reads do not touch the device. The setter edits only the two enable bits of the current
 * value and writes it back.
 */
using System;
using System.Collections;
using System.Threading.Tasks;

namespace BLE.HI.GN {
    public class GNAccelerometerTapConfig : PlatformProperty {
        private const ushort ProgramControlMask = 0x01;
        private const ushort CallControlMask = 0x02;
        private const ushort AllowChangingProgramMask = 0x0100;
        private const ushort AllowChangingCallMask = 0x0200;

        /// <summary>
        /// Returns 0 unless Data is exactly two bytes long, so every flag then reads as false.
        /// </summary>
        private ushort GetAccelerometerTapConfig() {
            if ((Data != null) && (Data.Length == 2)) {
                return BitConverter.ToUInt16(Data, 0);
            }
            return 0;
        }

        public bool IsChangeProgramEnabled => (GetAccelerometerTapConfig() & ProgramControlMask) == ProgramControlMask;
        public bool IsCallEnabled => (GetAccelerometerTapConfig() & CallControlMask) == CallControlMask;

        /// <summary>
        /// Starts from the current Data, so the bits outside 0 and 1 are written back unchanged.
        /// The BitArray constructor throws on null, so Data must already be present. BitArray bit 0
        /// is the lowest bit of byte 0.
        /// </summary>
        public async Task SetProgramAndCallEnable(bool programEnable, bool callEnable) {
            var bits = new BitArray(Data);
            var b = new byte[Data.Length];

            bits.Set(0, programEnable);
            bits.Set(1, callEnable);
            bits.CopyTo(b, 0);
            await Write(b);
        }

        public bool AllowChangingProgramConfiguration => (GetAccelerometerTapConfig() & AllowChangingProgramMask) == AllowChangingProgramMask;
        public bool AllowChangingCallConfiguration => (GetAccelerometerTapConfig() & AllowChangingCallMask) == AllowChangingCallMask;
    }
}
