namespace CyveZo.App.HI
{
    using CyveZo.App.Common;
    using CyveZo.App.HI.Platform;

    /// <summary>
    /// Property for program mask
    /// </summary>
    public class ProgramMaskProperty : PlatformProperty
    {
        private const int NB_OF_HI_PROGRAMS = 32;
        private readonly string[] LABELS_FOR_PROGRAMS = {"P1", "P2", "P3", "P4", "--", "AP", "SA", "SB", "SC", "IP", "BT"};

        /// <summary>
        /// Swaps each pair of adjacent bits.
        /// </summary>
        uint BitSwap1 (uint x) 
        {
            uint a = 0x55555555; 
            return ((x & a) << 1) | ((x & ~a) >> 1);
        }

        /// <summary>
        /// Swaps adjacent 2-bit groups.
        /// </summary>
        uint BitSwap2 (uint x) 
        {
            uint a = 0x33333333; 
            return ((x & a) << 2) | ((x & ~a) >> 2);
        }

        /// <summary>
        /// Swaps the two nibbles of each byte.
        /// </summary>
        uint BitSwap4 (uint x) 
        {
            uint a = 0x0f0f0f0f; 
            return ((x & a) << 4) | ((x & ~a) >> 4);
        }

        /// <summary>
        /// The three swaps reverse the bit order of the byte. For example, 0x01 becomes 0x80 and
        /// 0x0E becomes 0x70.
        /// </summary>
        byte SwapBits(byte value)
        {
            return (byte)BitSwap4(BitSwap2(BitSwap1(value)));
        }
        
        /// <summary>
        /// Gets the program mask
        /// </summary>
        /// <returns>
        /// The relative value of the corresponding property of the <see cref="BitVector" />
        /// </returns>
        public BitVector GetProgramMask()
        {
            // Only 4-byte data is decoded. Anything else yields an all-zero mask.
            if (this.Data != null && this.Data.Length == 4)
            {
                // Two leading zero bytes select the reversed form. Byte order and the bits within
                // each byte are both reversed, which is a full 32-bit reversal. For example,
                // {00,00,00,01} becomes {80,00,00,00}.
                if (this.Data[0] == 0 && this.Data[1] == 0)
                {
                    var value = new byte[4];
                    for (int index = 0; index < 4; index++)
                        value[4 - index - 1] = this.SwapBits(this.Data[index]);
                    return new BitVector(value, NB_OF_HI_PROGRAMS, this.LABELS_FOR_PROGRAMS);
                }
                else
                {
                    // Otherwise the Data array itself is handed to BitVector.
                    return new BitVector(this.Data, NB_OF_HI_PROGRAMS, this.LABELS_FOR_PROGRAMS);
                }
            }
            else
            {
                return new BitVector(new byte[4], NB_OF_HI_PROGRAMS, this.LABELS_FOR_PROGRAMS);
            }
        }

        /// <summary>
        /// Returns a string that represents the current property instance.
        /// </summary>
        /// <returns>A System.String containing the relative value of the corresponding property of the human instrument</returns>
        public override string ToString()
        {
            return this.GetProgramMask().ToString();
        }
    }
}
