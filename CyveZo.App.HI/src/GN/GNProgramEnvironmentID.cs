/*
 * Splits the data into one 32-bit environment id per preset, four bytes each, and formats them as
 * a labelled table in hex and decimal. The preset count is a virtual property so subclasses can
 * handle devices with fewer presets. The data length must equal that count times four, or nothing
 * is decoded and a warning is logged.
 */
using System;
using System.Linq;
using System.Text;

namespace BLE.HI.GN
{
    public class GNProgramEnvironmentID : PlatformProperty
    {
        private static readonly Common.Logging.ILogger logger = Common.Logging.LogProvider.LogManager.GetLogger<GNProgramEnvironmentID>();

        /// <summary>
        /// FormatProgramEnvironmentID indexes this array by preset number, so it must hold at least
        /// NbOfHIPresets entries.
        /// </summary>
        static readonly string[] LABELS_FOR_PRESETS = new string[] { "P1", "P2", "P3", "P4", "AP", "SAS", "BTB" };

        protected virtual int NbOfHIPresets
        {
            get { return 7; }
        }

        public UInt32[] GetProgramEnvironmentIDs()
        {
            if (Data != null && Data.Length == (NbOfHIPresets * 4))
            {
                UInt32[] presetEnvs = new UInt32[NbOfHIPresets];
                // Buffer.BlockCopy copies raw bytes, so each id takes its four bytes in the
                // machine's byte order. With 7 presets the data must be 28 bytes.
                Buffer.BlockCopy(Data, 0, presetEnvs, 0, NbOfHIPresets * 4);
                return presetEnvs;
            } else if (Data != null)
            {
                logger.Warn("Data with wrong length detected !!! Length: {0}", Data.Length);
            }
            return null;
        }

        public UInt32 GetProgramEnvironmentID(byte presetIndex)
        {
            UInt32[] presetEnvs = GetProgramEnvironmentIDs();
            if (presetEnvs != null && presetIndex < NbOfHIPresets)
            {
                return presetEnvs[presetIndex];
            }
            // Missing data, a wrong length and an out-of-range index all yield 0, which looks the
            // same as a real id of 0.
            return 0;
        }

        private string FormatProgramEnvironmentID(byte presetIndex)
        {
            UInt32 envID = GetProgramEnvironmentID(presetIndex);

            // The label is padded to three characters and the decimal value is right-aligned to
            // width 7. For example, id 255 at index 0 gives P1 : 0x000000FF followed by the padded
            // 255.
            return string.Format("{0,-3}: {1} - {2,7}", LABELS_FOR_PRESETS[presetIndex], "0x" + envID.ToString("X8"), envID);
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            for (byte i = 0; i < NbOfHIPresets; i++)
            {
                sb.Append(FormatProgramEnvironmentID(i));
                if (i < (NbOfHIPresets - 1))
                {
                    sb.Append("\n");
                }
            }
            return sb.ToString();
        }
    }
}
