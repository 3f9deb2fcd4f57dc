/*
 * Keeps the last known standard features, refreshed from data of 8 or 9 bytes or taken from the
 * last write. Writing uses one of two layouts. For the IsDooku variant, the current active program
 * byte is fetched from another property and placed in front of the feature bytes; otherwise the
 * feature array is written as it is.
 */
using System;
using System.Threading.Tasks;

namespace BLE.HI.GN
{
    public class GNStdFeatures : PlatformProperty
    {
        /// <summary>
        /// Null until valid data is seen or SetStdFeatures runs; data of any other length leaves
        /// the previous value in place.
        /// </summary>
        private StandardFeaturesBLE? lastKnownValue = null;

        public StandardFeaturesBLE? GetLastKnownStdFeatures()
        {
            if (Data != null)
            {
                if (Data.Length == 8 || Data.Length == 9)
                {
                    lastKnownValue = new StandardFeaturesBLE(Data);
                }
            }
            return lastKnownValue;
        }

        public override string ToString()
        { 
            var stdFeatures = GetLastKnownStdFeatures();
            // GetLastKnownStdFeatures above also refreshes lastKnownValue, so this check sees the
            // updated cache.
            if (lastKnownValue == null)
            {
                return "N/A";
            }
            return (lastKnownValue.Value.IsDooku ? "F1 F2 F3 F4 F5 F6 F7 F8 F9" : "F1 F2 F3 F4 F5 F6 F7 F8") + "\n" + stdFeatures.ToString();
        }

        public async Task SetStdFeatures(StandardFeaturesBLE stdFeatures)
        {
            // Cached before the write, so it reflects the requested features even if the write
            // fails.
            lastKnownValue = stdFeatures;
            if (stdFeatures.IsDooku)
            {
                // For example, with 9 features the buffer is 10 bytes: the program byte, then the
                // features.
                var writedata = new byte[stdFeatures.NbOfStandardFeatures + 1];
                var cap = await platform.Get<GNCurrentActiveProgram>();
                writedata[0] = cap.GetCurrentActiveProgram();
                Array.Copy(stdFeatures.StandardFeaturesArray, 0, writedata, 1, stdFeatures.NbOfStandardFeatures);
                await Write(writedata);
            }
            else
            {
                await Write(stdFeatures.StandardFeaturesArray);
            }

        }

    }
}
