/*
 * Decodes a 4-byte bit field into per-accessory allowed flags. GetAccessoryWhiteList converts Data
 * to a uint, and each Is…Allowed property tests one mask against that value. ToString prints all
 * ten flags as 0 or 1. Nothing is cached: every property reads Data again on each call, so a
 * change to Data shows up at once.
 */
using System;
namespace BLE.HI
{
    public class GNAccessoryWhiteList : PlatformProperty
    {
        /// <summary>
        /// Each mask is a single bit. Bits 0x40, 0x200 and 0x400 have no mask here, so setting them
        /// changes no flag.
        /// </summary>
        private readonly uint SAS_MASK = 0x1;
        private readonly uint SM_MASK = 0x2;
        private readonly uint SAS2_MASK = 0x4;
        private readonly uint SM2_MASK = 0x8;
        private readonly uint SMPRO2_MASK = 0x10;
        private readonly uint SMMICRO2_MASK = 0x20;
        private readonly uint BTB_MASK = 0x80;
        private readonly uint BTB2_MASK = 0x100;
        private readonly uint RC_MASK = 0x800;
        private readonly uint RC2_MASK = 0x1000;
        /// <summary>
        /// Only exactly 4 bytes are decoded, using BitConverter's machine byte order. Null Data or
        /// any other length gives 0, which makes every flag false.
        /// </summary>
        public uint GetAccessoryWhiteList()
        {
            if (Data != null && Data.Length == 4)
            {
                return BitConverter.ToUInt32(Data, 0);
            }
            return 0;
        }

        /// <summary>
        /// A flag is true when its mask bit is set. For example, a value of 0x81 makes IsSASAllowed
        /// and IsBTBAllowed true and all the others false.
        /// </summary>
        public bool IsSASAllowed
        {
            get
            {
                return (GetAccessoryWhiteList() & SAS_MASK) == SAS_MASK;
            }
        }

        public bool IsSMAllowed
        {
            get
            {
                return (GetAccessoryWhiteList() & SM_MASK) == SM_MASK;
            }
        }

        public bool IsSAS2Allowed
        {
            get
            {
                return (GetAccessoryWhiteList() & SAS2_MASK) == SAS2_MASK;
            }
        }

        public bool IsSM2Allowed
        {
            get
            {
                return (GetAccessoryWhiteList() & SM2_MASK) == SM2_MASK;
            }
        }

        public bool IsSMPro2Allowed
        {
            get
            {
                return (GetAccessoryWhiteList() & SMPRO2_MASK) == SMPRO2_MASK;
            }
        }

        public bool IsSMMicro2Allowed
        {
            get
            {
                return (GetAccessoryWhiteList() & SMMICRO2_MASK) == SMMICRO2_MASK;
            }
        }

        public bool IsBTBAllowed
        {
            get
            {
                return (GetAccessoryWhiteList() & BTB_MASK) == BTB_MASK;
            }
        }

        public bool IsBTB2Allowed
        {
            get
            {
                return (GetAccessoryWhiteList() & BTB2_MASK) == BTB2_MASK;
            }
        }

        public bool IsRCAllowed
        {
            get
            {
                return (GetAccessoryWhiteList() & RC_MASK) == RC_MASK;
            }
        }
        public bool IsRC2Allowed
        {
            get
            {
                return (GetAccessoryWhiteList() & RC2_MASK) == RC2_MASK;
            }
        }

        /// <summary>
        /// Lays the flags out as five rows of two labelled columns, each shown as 0 or 1 via
        /// Convert.ToByte. Building the string decodes Data ten times.
        /// </summary>
        public override string ToString()
        {
            return string.Format("SAS   : {0}   SM    : {1}\nSAS2  : {2}   SM2   : {3}\nSMPRO2: {4}   SMMIC2: {5}\n" +
                "BTB   : {6}   BTB2  : {7}\nRC    : {8}   RC2   : {9}", Convert.ToByte(IsSASAllowed), Convert.ToByte(IsSMAllowed),
                Convert.ToByte(IsSAS2Allowed), Convert.ToByte(IsSM2Allowed), Convert.ToByte(IsSMPro2Allowed), Convert.ToByte(IsSMMicro2Allowed),
                Convert.ToByte(IsBTBAllowed), Convert.ToByte(IsBTB2Allowed), Convert.ToByte(IsRCAllowed), Convert.ToByte(IsRC2Allowed));
        }
    }
}
