/*
 * Holds a device's settings and gives snapshots value equality: flags, program index, both
 * volumes, gain info and the feature dictionary's contents must all match. Equals and GetHashCode
 * read the same fields, and both treat the dictionary by contents through FeaturesEqual and
 * FeaturesHashCode, so equal snapshots hash alike. The properties are settable, so changing a
 * snapshot after it is stored in a hash set or used as a dictionary key changes its hash.
 */
using System;
using System.Collections.Generic;
using BLE.HI;

namespace Model
{
    /// <summary>
    /// Holds a device's settings. FeatureToFeatureValue is get-only, so callers fill it but cannot
    /// replace it.
    /// </summary>
    public class HearingInstrumentSnapshot
    {
        public SnapshotContents ContentsFlag { get; set; }
        public ProgramIndex ProgramIndex { get; set; }
        public Dictionary<string, string> FeatureToFeatureValue { get; } = new Dictionary<string, string>();
        public Volume MicrophoneVolume { get; set; }
        public Volume DeviceVolume { get; set; }
        public GainInfo GainInfo { get; set; }

        public override bool Equals(object obj)
        {
            // The feature dictionaries are compared by their entries, not by reference.
            return obj is HearingInstrumentSnapshot snapshot &&
                   ContentsFlag == snapshot.ContentsFlag &&
                   ProgramIndex == snapshot.ProgramIndex &&
                   EqualityComparer<Volume>.Default.Equals(MicrophoneVolume, snapshot.MicrophoneVolume) &&
                   EqualityComparer<Volume>.Default.Equals(DeviceVolume, snapshot.DeviceVolume) &&
                   FeaturesEqual(FeatureToFeatureValue, snapshot.FeatureToFeatureValue) &&
                   EqualityComparer<GainInfo>.Default.Equals(GainInfo, snapshot.GainInfo);
        }
        public override int GetHashCode()
        {
            int hashCode = 365092343;
            // Combines the same fields Equals uses. Multiplication overflow wraps in the default
            // unchecked context.
            hashCode = hashCode * -1521134295 + ContentsFlag.GetHashCode();
            hashCode = hashCode * -1521134295 + ProgramIndex.GetHashCode();
            hashCode = hashCode * -1521134295 + EqualityComparer<Volume>.Default.GetHashCode(MicrophoneVolume);
            hashCode = hashCode * -1521134295 + EqualityComparer<Volume>.Default.GetHashCode(DeviceVolume);
            hashCode = hashCode * -1521134295 + FeaturesHashCode(FeatureToFeatureValue);
            hashCode = hashCode * -1521134295 + EqualityComparer<GainInfo>.Default.GetHashCode(GainInfo);
            return hashCode;
        }

        /// <summary>
        /// Order does not matter: {x:1, y:2} equals {y:2, x:1}.
        /// </summary>
        private static bool FeaturesEqual(Dictionary<string, string> a, Dictionary<string, string> b)
        {
            if (ReferenceEquals(a, b)) return true;
            // With equal counts, finding every key of a in b proves the key sets match, so the
            // loop checks a only.
            if (a == null || b == null || a.Count != b.Count) return false;
            foreach (var pair in a)
            {
                if (!b.TryGetValue(pair.Key, out var value) || value != pair.Value) return false;
            }
            return true;
        }

        private static int FeaturesHashCode(Dictionary<string, string> features)
        {
            if (features == null) return 0;
            int hash = 0;
            foreach (var pair in features)
            {
                // XOR makes the total independent of enumeration order, as FeaturesEqual is; a
                // null value hashes as 0.
                hash ^= pair.Key.GetHashCode() * 31 + EqualityComparer<string>.Default.GetHashCode(pair.Value);
            }
            return hash;
        }
    }
}
