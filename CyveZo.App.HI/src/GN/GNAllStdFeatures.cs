/*
 * Decodes the cached standard-feature bytes into one StandardFeaturesBLE record per program, with
 * the layout picked from the total length, and packs an edited set back into bytes for writing.
 * Both directions take the layout from the cache: GetAllStdFeatures checks the length, and
 * SetAllStdFeatures asks IsP5P6, which decodes the cache again. The subclass changes only the
 * program count of the second layout.
 */
using System;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using BLE.HI.BaseTypes;

namespace BLE.HI.GN {
    public class GNAllStdFeatures : PlatformProperty {
        private readonly string[] LABELS_FOR_PROGRAMS = new[] {"P1", "P2", "P3", "P4", "--", "AP", "SA", "SB", "SC"};

        public const int NbOfProgramsWithStdFeaturesP5P6 = 4;
        public const int NbOfProgramsWithStdFeaturesDooku = 9;

        /// <summary>
        /// Virtual so a subclass can change the program count of the second layout, and decoding,
        /// validation and encoding all read it.
        /// </summary>
        protected virtual int _nbOfProgramsWithStdFeaturesDooku => NbOfProgramsWithStdFeaturesDooku;

        public StandardFeaturesBLE[] GetAllStdFeatures() {

            // Zero stays a sentinel for no recognised layout, which leads to the default return.
            int nbOfProgramsWithStdFeatures = 0;
            int nbOfStdFeaturesPerProgram = 0;

            if (Data != null) {
                // 32 bytes means 4 programs with 8 features each.
                if (Data.Length == 32) {
                    nbOfProgramsWithStdFeatures = NbOfProgramsWithStdFeaturesP5P6;
                    nbOfStdFeaturesPerProgram = StandardFeaturesBLE.NbOfStdFeaturesPerProgram8;
                }
                else if (Data.Length == _nbOfProgramsWithStdFeaturesDooku * StandardFeaturesBLE.NbOfStdFeaturesPerProgram9) {
                    nbOfProgramsWithStdFeatures = _nbOfProgramsWithStdFeaturesDooku;
                    nbOfStdFeaturesPerProgram = StandardFeaturesBLE.NbOfStdFeaturesPerProgram9;
                }
            }
            if (nbOfProgramsWithStdFeatures == 0) {
                // Unknown lengths fall back to 4 default 8-feature entries, so IsP5P6 and IsDooku
                // read from a default record.
                return new[] {StandardFeaturesBLE.Default(8), StandardFeaturesBLE.Default(8), StandardFeaturesBLE.Default(8), StandardFeaturesBLE.Default(8)};
            }

            StandardFeaturesBLE[] stdFeatures = new StandardFeaturesBLE[nbOfProgramsWithStdFeatures];
            for (int i = 0; i < nbOfProgramsWithStdFeatures; i++) {
                // Program i takes the slice starting at i times the per-program size, so with 8
                // features program 2 gets bytes 16 to 23.
                stdFeatures[i] = new StandardFeaturesBLE(Data.Skip(i * nbOfStdFeaturesPerProgram).Take(nbOfStdFeaturesPerProgram).ToArray());
            }
            return stdFeatures;
        }

        /// <summary>
        /// Each access decodes the whole cache again and reads the flag from the first record only.
        /// </summary>
        public bool IsP5P6 => GetAllStdFeatures()[0].IsP5P6;
        public bool IsDooku => GetAllStdFeatures()[0].IsDooku;

        public override string ToString() {
            StandardFeaturesBLE[] stdFeatures = GetAllStdFeatures();
            StringBuilder sb = new StringBuilder();

            // The F9 column is added only when the first record reports the Dooku layout.
            sb.Append("    F1 F2 F3 F4 F5 F6 F7 F8" + (IsDooku ? " F9" : "") + "\n");
            for (byte i = 0; i < stdFeatures.Length; i++) {                
                // Index i + 1 is passed but the format uses only {1}, the feature text.
                sb.AppendFormat(LABELS_FOR_PROGRAMS[i] + ": {1}", i + 1, stdFeatures[i].ToString());
                // No newline follows the last row.
                if (i < stdFeatures.Length -1 )
                    sb.Append("\n");
            }
            return sb.ToString();
        }

        /// <summary>
        /// Set the standard freatures.
        /// </summary>
        public async Task SetAllStdFeatures(StandardFeaturesBLE[] allStdFeatures) {

            // A null array, or one with the wrong count, returns without writing anything.
            if ( allStdFeatures == null || (allStdFeatures.Length != NbOfProgramsWithStdFeaturesP5P6 && allStdFeatures.Length != _nbOfProgramsWithStdFeaturesDooku) ) {
                return;
            }

            for (int i = 0; i < allStdFeatures.Length; i++) {
                // One null inner array aborts the whole write before any bytes are built.
                if (allStdFeatures[i].StandardFeaturesArray == null) return;
            }
            
            // The layout follows the currently cached data, not the argument's length. Writing 4
            // entries when the cache is in 9-program format would index past the array.
            var nbOfProgramsWithStadardFeatures = IsP5P6 ? NbOfProgramsWithStdFeaturesP5P6 : _nbOfProgramsWithStdFeaturesDooku;
            var stdNbOfStdFeaturesPerProgram = IsP5P6 ? StandardFeaturesBLE.NbOfStdFeaturesPerProgram8 : StandardFeaturesBLE.NbOfStdFeaturesPerProgram9;

            // For the 8-feature layout the buffer is 4 times 8, giving 32 bytes, the length the
            // decoder recognises.
            byte[] data = new byte[nbOfProgramsWithStadardFeatures * stdNbOfStdFeaturesPerProgram];

            for (byte i = 0; i < nbOfProgramsWithStadardFeatures; i++) {
                // Each inner array must hold at least the per-program size, or BlockCopy throws.
                // Extra bytes and extra entries are left out.
                Buffer.BlockCopy(allStdFeatures[i].StandardFeaturesArray, 0, data, i * stdNbOfStdFeaturesPerProgram, stdNbOfStdFeaturesPerProgram);
            }
            
            await Write(data);
        }
    }

    public class GNAllStdFeaturesD3Nexia : GNAllStdFeatures {
        /// <summary>
        /// This variant uses 4 programs with 9 features each, so the second layout is 36 bytes.
        /// </summary>
        protected override int _nbOfProgramsWithStdFeaturesDooku => 4;
    }
}
