/*
 * Splits concatenated per-program gain records into GainInfoBLE entries, choosing the record size
 * and decoder from the total data length. 132 bytes give eleven 12-byte records. 117 or 52 bytes
 * give nine 13-byte records plus two default slots. 24 bytes give a single record, and 169 bytes
 * give thirteen slots. Any other length, including no data, gives eleven default entries. The
 * D3Nexia subclass instead derives the slot count from the length, and ToString prints each slot
 * under a program label.
 */
using System;
using System.Linq;
using System.Text;
using BLE.HI.BaseTypes;

namespace BLE.HI.GN {
    public class GNAllGainData : PlatformProperty {

        /// <summary>
        /// Labels are indexed by slot position. ToString prints "--" for slots beyond the eleventh,
        /// such as slots 11 and 12 of the 169-byte layout.
        /// </summary>
        private readonly string[] LABELS_FOR_PROGRAMS = new[] { "P1", "P2", "P3", "P4", "--", "AP", "SA", "SB", "SC", "IP", "BT" };

        private const int NB_OF_HI_PROGRAMS = 11;

        /// <summary>
        /// Clearing Data makes GetGainInfos return the eleven default entries until a new value
        /// arrives.
        /// </summary>
        internal override void DeviceDisconnected() {
            Data = null;
            base.DeviceDisconnected();
        }

	    /// <summary>
	    /// Virtual so subclasses can replace the length-based layout choice. Callers receive a new
	    /// array on each call.
	    /// </summary>
	    public virtual GainInfoBLE[] GetGainInfos() {

            if ((Data != null) && (Data.Length == 132)) { // 11 x 12
                GainInfoBLE[] infos = new GainInfoBLE[NB_OF_HI_PROGRAMS];
                for (int i = 0; i < infos.Length; i++) {
                    byte[] gainDataForOneProgram = Data.Skip(i * 12).Take(12).ToArray();
                    infos[i] = GainDataUtility.CreateGainInfoFromGainDataP6(gainDataForOneProgram);
                }
                return infos;
            } 
            
            // 117 bytes is 9 x 13. The loop stops at infos.Length - 2, so it decodes slots 0 to 8
            // and leaves slots 9 and 10 for the defaults below.
            if ((Data != null) && ((Data.Length == 117 || Data.Length == 52))) {
                GainInfoBLE[] infos = new GainInfoBLE[NB_OF_HI_PROGRAMS];
                for (int i = 0; i < infos.Length - 2; i++) {
                    byte[] gainDataForOneProgram = Data.Skip(i  * 13).Take(13).ToArray();
                    infos[i] = GainDataUtility.CreateGainInfoFromGainDataDooku(gainDataForOneProgram);
                }
                infos[9] = GainInfoBLE.Default(true, false, 10);
                infos[10] = GainInfoBLE.Default(true, false, 10);
                return infos;
            } 
            
            // Returns an array of one element, so GetGainInfo with any index above 0 throws in
            // this case.
            if ((Data != null) && (Data.Length == 24)) {
                return new[] {GainDataUtility.CreateGainInfoFromGainDataWolverine(Data)};
            }

            // 13 by 13 bytes gives 169, but only slots 0 to 8 are decoded. Slots 9 to 12 get
            // defaults.
            if ((Data != null) && (Data.Length == 169)) { // 13 x 13
                GainInfoBLE[] infos = new GainInfoBLE[13];
                for (int i = 0; i < infos.Length - 2; i++) {
                    byte[] gainDataForOneProgram = Data.Skip(i * 13).Take(13).ToArray();
                    infos[i] = GainDataUtility.CreateGainInfoFromGainDataDooku(gainDataForOneProgram);
                }
                infos[9] = GainInfoBLE.Default(true, false, 10);
                infos[10] = GainInfoBLE.Default(true, false, 10);
                infos[11] = GainInfoBLE.Default(true, false, 10);
                infos[12] = GainInfoBLE.Default(true, false, 10);
                return infos;
            }
            else {
                // Fallback for missing data or an unrecognised length: eleven default entries, one
                // for each label position.
                return new[]{GainInfoBLE.Default(true, false, 9),
                             GainInfoBLE.Default(true, false, 9),
                             GainInfoBLE.Default(true, false, 9),
                             GainInfoBLE.Default(true, false, 9),
                             GainInfoBLE.Default(true, false, 9),
                             GainInfoBLE.Default(true, false, 9),
                             GainInfoBLE.Default(true, false, 9),
                             GainInfoBLE.Default(true, false, 9),
                             GainInfoBLE.Default(true, false, 9),
                             GainInfoBLE.Default(true, false, 9),
                             GainInfoBLE.Default(true, false, 9)}; 
            }
        }

        /// <summary>
        /// Decodes the whole array on each call and then indexes it. An index past the array's
        /// length throws IndexOutOfRangeException.
        /// </summary>
        public GainInfoBLE GetGainInfo(byte programIndex) => GetGainInfos()[programIndex];

        /// <summary>
        /// Each entry's text may span several lines. The first line follows the label, and later
        /// lines are indented four spaces so they sit under it.
        /// </summary>
        public override string ToString() {
            GainInfoBLE[] infos = GetGainInfos();
            StringBuilder sb = new StringBuilder();

            for (int i = 0; i < infos.Length; i++) {
                if (sb.Length > 0) {
                    sb.Append("\n");
                }
                sb.Append($"{(i < LABELS_FOR_PROGRAMS.Length ? LABELS_FOR_PROGRAMS[i] : "--")}: ");
                string[] lines = infos[i].ToString().Split('\n');
                for (int j = 0; j < lines.Length; j++) {
                    if (j > 0) {
                        sb.Append("\n");
                    }
                    sb.Append($"{(j == 0 ? "" : "    ")}{lines[j]}");
                }
            }
            return sb.ToString();
        }
    }

    /// <summary>
    /// Variant whose data is always read as back-to-back 13-byte records, with no fixed slot count
    /// or default padding.
    /// </summary>
    public class GNAllGainDataD3Nexia : GNAllGainData {
        private const int GainDataLength = 13;

        public override GainInfoBLE[] GetGainInfos() {
            // The number of programs is derived from the length in 13-byte records, for example 52
            // / 13 = 4. Any remainder bytes are ignored, and missing Data yields the base defaults.
            if (Data == null) {
                return base.GetGainInfos();
            }
            GainInfoBLE[] gainInfos = new GainInfoBLE[Data.Length / GainDataLength];

            for (int i = 0; i < gainInfos.Length; i++) {
                byte[] gainDataForOneProgram = Data.Skip(i * GainDataLength).Take(GainDataLength).ToArray();
                gainInfos[i] = GainDataUtility.CreateGainInfoFromGainDataDooku(gainDataForOneProgram);
            }
            return gainInfos;
        }
    }
}
