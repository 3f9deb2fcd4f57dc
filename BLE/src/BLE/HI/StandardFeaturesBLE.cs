/*
 * Value type holding one byte per standard feature, with exactly 8 or 9 entries, where 255 marks a
 * disabled feature. The constructor rejects null and any other length, and Default builds an
 * all-disabled set of the requested size. A default-constructed struct has a null array, and each
 * member handles that case: it reports zero features and reads every index as disabled. The array
 * is stored by reference, not copied, so the indexer setter changes the caller's array and every
 * copy of the struct that shares it.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Text;

namespace BLE.HI
{
    /// <summary>
    /// Allows reading and setting standard features for P5/P6 and D1
    /// </summary>
    public struct StandardFeaturesBLE
    {
        public const int NbOfStandardFeaturesP5P6 = 8;
        public const int NbOfStandardFeaturesD1 = 9;
        /// <summary>
        /// Aliases of the two counts above, named by the number of features per program.
        /// </summary>
        public const int NbOfStdFeaturesPerProgram8 = NbOfStandardFeaturesP5P6;
        public const int NbOfStdFeaturesPerProgram9 = NbOfStandardFeaturesD1;
        public const byte StandardFeatureDisabled = 255;

        public StandardFeaturesBLE(byte[] standardFeaturesArray)
        {
            if (standardFeaturesArray == null || 
                  (standardFeaturesArray.Length != NbOfStandardFeaturesP5P6 && 
                   standardFeaturesArray.Length != NbOfStandardFeaturesD1))
                throw new ArgumentException("Number of standard features must be either " +
                  NbOfStandardFeaturesP5P6.ToString() + " or " + NbOfStandardFeaturesD1.ToString());
            StandardFeaturesArray = standardFeaturesArray;
        }

        public static StandardFeaturesBLE Default(byte nbOfStandardFeatures)
        {
            if (nbOfStandardFeatures != NbOfStandardFeaturesP5P6 && nbOfStandardFeatures != NbOfStandardFeaturesD1)
                throw new ArgumentException("Number of standard features must be either " + NbOfStandardFeaturesP5P6.ToString() + " or " + NbOfStandardFeaturesD1.ToString());
            byte[] data = new byte[nbOfStandardFeatures];
            for (int i = 0; i < nbOfStandardFeatures; ++i)
                data[i] = StandardFeatureDisabled;
            return new StandardFeaturesBLE(data);
        }

        /// <summary>
        /// The actual array with standard features
        /// </summary>
        public byte[] StandardFeaturesArray { get; }

        /// <summary>
        /// Number of standard features. Currently it is either 8 or 9.
        /// </summary>
        public byte NbOfStandardFeatures
        {
            get
            {
                // Zero only for a default-constructed struct, since the constructor accepts only 8
                // or 9 entries.
                return (byte)(StandardFeaturesArray != null ? StandardFeaturesArray.Length : 0);
            }
        }

        /// <summary>
        /// True if this standard features instance is for P5 or P6, false otherwise
        /// </summary>
        public bool IsP5P6
        {
            get
            {
                return NbOfStandardFeatures == NbOfStandardFeaturesP5P6;
            }
        }

        /// <summary>
        /// True if this standard features instance is for D1, false otherwise
        /// </summary>
        public bool IsD1
        {
            get
            {
                return NbOfStandardFeatures == NbOfStandardFeaturesD1;
            }
        }

        public bool IsDooku => IsD1;

        /// <summary>
        /// Standard feature at specified index
        /// </summary>
        /// <param name="index">Index of the standard feature. Standard feature disabled (255) if out of range.</param>
        /// <returns></returns>
        public byte this[int index]
        {
            get
            {
                // Indexes at or past the count read as 255 instead of throwing.
                return StandardFeaturesArray != null && index < NbOfStandardFeatures ? StandardFeaturesArray[index] : StandardFeatureDisabled;
            }
            set
            {
                // Writes at or past the count are ignored without any error.
                if (StandardFeaturesArray != null && index < NbOfStandardFeatures)
                    StandardFeaturesArray[index] = value;
            }
        }

        public override string ToString()
        {
            if (StandardFeaturesArray != null)
            {
                StringBuilder sb = new StringBuilder();
                // Example: [01,FF,0A,...] prints as "01 -- 0A ...", with one space between entries
                // and none at the end.
                for (byte i = 0; i < NbOfStandardFeatures; ++i)
                {
                    byte f = StandardFeaturesArray[i];
                    if (f != StandardFeatureDisabled)
                        sb.AppendFormat("{0}", f.ToString("X2"));
                    else
                        sb.Append("--");
                    if (i < NbOfStandardFeatures - 1)
                        sb.Append(" ");
                }
                return sb.ToString();
            }
            return "N/A";
        }

        public bool Equals(StandardFeaturesBLE other)
        {
            return this == other;
        }

        public override bool Equals(object obj)
        {
            return obj is StandardFeaturesBLE && this == (StandardFeaturesBLE)obj;
        }

        public static bool operator ==(StandardFeaturesBLE x, StandardFeaturesBLE y)
        {
            // Two default-constructed values are equal, and a null array never equals a filled
            // one. Otherwise entries are compared in order, so arrays of different lengths differ.
            if (x.StandardFeaturesArray == null && y.StandardFeaturesArray == null)
                return true;
            return x.StandardFeaturesArray != null && 
                   y.StandardFeaturesArray != null && 
                   x.StandardFeaturesArray.SequenceEqual(y.StandardFeaturesArray);
        }

        public static bool operator !=(StandardFeaturesBLE x, StandardFeaturesBLE y)
        {
            return !(x == y);
        }

        public override int GetHashCode()
        {
            // Each entry is weighted by 2^i, so [1,2] hashes to 1 + 2*2 = 5; equal arrays always
            // give equal hashes, matching ==.
            int res = 0;
            if (StandardFeaturesArray != null)
            {
                for (int i = 0; i < NbOfStandardFeatures; ++i)
                    res += StandardFeaturesArray[i] * (1 << i);
            }
            return res;
        }
    }

}
