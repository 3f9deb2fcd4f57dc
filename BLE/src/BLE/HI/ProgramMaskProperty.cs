/*
 * Decodes a four-byte program mask into an 11-entry BitVector labelled P1 to BT. When the first
 * two bytes are zero, the value is treated as bit-reversed: the byte order is flipped and each
 * byte's bits are reversed with three mask-and-shift swaps. Other four-byte data is passed through
 * as it is, and data that is missing or not exactly four bytes long gives an all-clear mask.
 */
using BLE.GATT;
using Common;
using Common.Logging;
using CyveZo.App.Tracing;
using CyveZo.XPlatform.Logging;

namespace BLE.HI
{
    /// <summary>
    ///  InstrumentSetting of the hearing instrument.
    /// </summary>
    public class ProgramMaskProperty : PlatformProperty
    {
        private readonly string[] LABELS_FOR_PROGRAMS = { "P1", "P2", "P3", "P4", "--", "AP", "SA", "SB", "SC", "IP", "BT" };
        private const int NB_OF_HI_PROGRAMS = 11;

        public ProgramMaskProperty()
        {
        }
        #region private
        private uint bitSwap1(uint x)
        {
            uint m1 = 0x55555555;  // cookoo bit swap masks
            return ((x & m1) << 1) | ((x & ~m1) >> 1);
        }

        private uint bitSwap2(uint x)
        {
            uint m1 = 0x33333333;  // cookoo bit swap masks
            return ((x & m1) << 2) | ((x & ~m1) >> 2);
        }

        private uint bitSwap4(uint x)
        {
            uint m1 = 0x0F0F0F0F;  // cookoo bit swap masks
            return ((x & m1) << 4) | ((x & ~m1) >> 4);
        }

        /// <summary>
        /// Swaps adjacent bits, then bit pairs, then nibbles, which reverses all eight bits: 0x03
        /// goes to 0x03, then 0x0C, then 0xC0.
        /// </summary>
        private byte swapBits(byte value)
        {
            return (byte)bitSwap4(bitSwap2(bitSwap1((uint)value)));
        }
        #endregion private

        public BitVector GetProgramMask()
        {
            var bytes = Data;
            if (bytes != null && Data.Length == 4)
            {
                if (Data[0] == 0 && Data[1] == 0)
                {
                    var leBytes = new byte[4];
                    for(int i=0; i<4; ++i)
                    {
                        // Byte i goes to position 3-i, bit-reversed, so [00,00,00,03] becomes
                        // [C0,00,00,00].
                        leBytes[4-i-1] = swapBits(bytes[i]);
                    }
                    return new BitVector(leBytes, NB_OF_HI_PROGRAMS, LABELS_FOR_PROGRAMS);
                }
                else
                {
                    return new BitVector(bytes, NB_OF_HI_PROGRAMS, LABELS_FOR_PROGRAMS);
                }
            }
            return new BitVector(new byte[4], NB_OF_HI_PROGRAMS, LABELS_FOR_PROGRAMS);
        }

        public override string ToString()
        {
            return GetProgramMask().ToString();
        }
    }
}
