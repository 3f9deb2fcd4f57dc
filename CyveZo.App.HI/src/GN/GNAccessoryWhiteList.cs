/*
 * Decodes the property's four data bytes as a 32-bit mask of permitted accessory types, with one
 * single-bit mask for each type. Each Is...Allowed property tests one bit of a freshly decoded
 * value. ToString lays all ten results out as a grid of 0 and 1 flags.
 */
using System;
using CyveZo.App.HI.Platform;

namespace CyveZo.App.HI.GN {
    public class GNAccessoryWhiteList : PlatformProperty {
        /// <summary>
        /// Each mask selects one bit. Bits 6, 9 and 10 are not tested by any property here.
        /// </summary>
        private readonly uint SAS_MASK = 1 << 0;
        private readonly uint SM_MASK = 1 << 1;
        private readonly uint SAS2_MASK = 1 << 2;
        private readonly uint SM2_MASK = 1 << 3;
        private readonly uint SMPRO2_MASK = 1 << 4;
        private readonly uint SMMICRO2_MASK = 1 << 5;
        private readonly uint BTB_MASK = 1 << 7;
        private readonly uint BTB2_MASK = 1 << 8;
        private readonly uint RC_MASK = 1 << 11;
        private readonly uint RC2_MASK = 1 << 12;

        /// <summary>
        /// Any length other than four bytes, or missing Data, yields 0, so every Is...Allowed
        /// property reports false.
        /// </summary>
        public uint GetAccessoryWhiteList() {
            if ((Data != null) && (Data.Length == 4)) {
                return BitConverter.ToUInt32(Data, 0);
            }
            return 0;
        }

        public bool IsSASAllowed => (GetAccessoryWhiteList() & SAS_MASK) == SAS_MASK;

        public bool IsSMAllowed => (GetAccessoryWhiteList() & SM_MASK) == SM_MASK;

        public bool IsSAS2Allowed => (GetAccessoryWhiteList() & SAS2_MASK) == SAS2_MASK;

        public bool IsSM2Allowed => (GetAccessoryWhiteList() & SM2_MASK) == SM2_MASK;

        public bool IsSMPro2Allowed => (GetAccessoryWhiteList() & SMPRO2_MASK) == SMPRO2_MASK;

        public bool IsSMMicro2Allowed => (GetAccessoryWhiteList() & SMMICRO2_MASK) == SMMICRO2_MASK;

        public bool IsBTBAllowed => (GetAccessoryWhiteList() & BTB_MASK) == BTB_MASK;

        public bool IsBTB2Allowed => (GetAccessoryWhiteList() & BTB2_MASK) == BTB2_MASK;

        public bool IsRCAllowed => (GetAccessoryWhiteList() & RC_MASK) == RC_MASK;

        public bool IsRC2Allowed => (GetAccessoryWhiteList() & RC2_MASK) == RC2_MASK;

        /// <summary>
        /// Convert.ToByte turns each bool into 1 or 0. The labels are padded so the two columns
        /// line up over five lines, for example "SAS   : 1   SM    : 0" on the first line.
        /// </summary>
        public override string ToString() => $"SAS   : {Convert.ToByte(IsSASAllowed)}   SM    : {Convert.ToByte(IsSMAllowed)}\nSAS2  : {Convert.ToByte(IsSAS2Allowed)}   SM2   : {Convert.ToByte(IsSM2Allowed)}\nSMPRO2: {Convert.ToByte(IsSMPro2Allowed)}   SMMIC2: {Convert.ToByte(IsSMMicro2Allowed)}\nBTB   : {Convert.ToByte(IsBTBAllowed)}   BTB2  : {Convert.ToByte(IsBTB2Allowed)}\nRC    : {Convert.ToByte(IsRCAllowed)}   RC2   : {Convert.ToByte(IsRC2Allowed)}";
    }
}
