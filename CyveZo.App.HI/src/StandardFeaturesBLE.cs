using System;
using System.Linq;
using System.Text;

namespace CyveZo.App.HI
{
    /// <summary>
    /// Value type for standard features represented as a byte array.
    /// All standard features for any connected HI is supported. For P5/P6 the byte array has length 8 as example.
    /// </summary>
    public struct StandardFeaturesBLE
    {
        /// <summary>
        /// The number of standard features for HI P5 and P6
        /// </summary>
        public const int NbOfStandardFeaturesP5P6 = 8;
        /// <summary>
        /// The number of standard features for Dooku HIs
        /// </summary>
        public const int NbOfStandardFeaturesDooku = 9;

        /// <summary>
        /// Settings for setStandardFeatures{Array}
        /// </summary>
        public const byte StandardFeatureDisabled = 0xFF;

        /// <summary>
        /// Gets the standard features array. This is a byte array with different length depending on HI type.
        /// </summary>
        /// <returns>
        /// The standard features <see cref="StandardFeaturesBLE" />
        /// </returns>
        public byte[] StandardFeaturesArray { get; }

        /// <summary>
        /// Gets the number of standard features. This is the length of the standard features array.
        /// </summary>
        /// <returns>
        /// The number of standard features <see cref="byte" />
        /// </returns>
        public byte NbOfStandardFeatures => (byte)(this.StandardFeaturesArray?.Length ?? 0);

        /// <summary>
        /// Returns true if the HI is a P5 or P6 HI
        /// </summary>
        /// <returns>
        /// True/False <see cref="bool" />
        /// </returns>
        public bool IsP5P6 =>
            this.NbOfStandardFeatures == NbOfStandardFeaturesP5P6;

        /// <summary>
        /// Returns true if the HI is a Dooku-type HI
        /// </summary>
        /// <returns>
        /// True/False <see cref="bool" />
        /// </returns>
        public bool IsDooku =>
            this.NbOfStandardFeatures == NbOfStandardFeaturesDooku;

        /// <summary>
        /// Initializes a new instance of the <see cref="StandardFeaturesBLE"/> struct.
        /// </summary>
        /// <param name="standardFeaturesArray">
        /// The standard features array.
        /// </param>
        public StandardFeaturesBLE(byte[] standardFeaturesArray)
        {
            // Only lengths 8 and 9 are accepted. The array is kept by reference, so the caller's
            // later edits show through, and copies of this struct share and mutate the same array.
            if (standardFeaturesArray == null || (standardFeaturesArray.Length != NbOfStandardFeaturesP5P6 && standardFeaturesArray.Length != NbOfStandardFeaturesDooku))
            {
                throw new ArgumentException("Number of standard features must be either 8 or 9");
            }

            this.StandardFeaturesArray = standardFeaturesArray;
        }

        /// <summary>
        /// Constructor for default standard features with specified number of standard features (taking HI type as input)
        /// </summary>
        /// <param name="nbOfStandardFeatures">The number of standard features</param>
        /// <returns>Standard features</returns>
        public static StandardFeaturesBLE Default(byte nbOfStandardFeatures)
        {
            if (nbOfStandardFeatures != NbOfStandardFeaturesP5P6 && nbOfStandardFeatures != NbOfStandardFeaturesDooku)
            {
                throw new ArgumentException("Number of standard features must be either 8 or 9");
            }

            // Every feature starts as 0xFF, which ToString prints as "--".
            var value = new byte[nbOfStandardFeatures];
            for (var i = 0; i < nbOfStandardFeatures; i++)
            {
                value[i] = StandardFeatureDisabled;
            }

            return new StandardFeaturesBLE(value);
        }

        /// <summary>
        /// Gets or sets the value at index given.
        /// </summary>
        /// <param name="index">The index.</param>
        /// <returns>Value <see cref="byte"/></returns>
        public byte this[int index]
        {
            get
            {
                // A default instance has a null array, a count of 0, and is neither P5P6 nor
                // Dooku. Reads out of range or on a null array return 0xFF instead of throwing.
                return (this.StandardFeaturesArray != null && index >= 0 && index < this.NbOfStandardFeatures) ? this.StandardFeaturesArray[index] : StandardFeatureDisabled;
            }

            set
            {
                // Out-of-range writes are silently dropped.
                if (this.StandardFeaturesArray != null && index >= 0 && index < this.NbOfStandardFeatures)
                {
                    this.StandardFeaturesArray[index] = value;
                }
            }
        }

        /// <summary>
        /// Override Object.ToString
        /// Returns a nice formated string version based on the array
        /// </summary>
        /// <returns>String representation <see cref="string"/></returns>
        public override string ToString()
        {
            var standardFeaturesAsString = new StringBuilder();

            if (this.StandardFeaturesArray != null)
            {
                // Each value prints as two hex digits with single spaces between. For example,
                // {0x01, 0xFF, 0x1A} prints as "01 -- 1A".
                for (byte i = 0; i < this.NbOfStandardFeatures; i++)
                {
                    var value = this.StandardFeaturesArray[i];
                    if (value != StandardFeatureDisabled)
                    {
                        standardFeaturesAsString.AppendFormat("{0}", value.ToString("X2"));
                    }
                    else
                    {
                        standardFeaturesAsString.Append("--");
                    }

                    if (i < this.NbOfStandardFeatures - 1)
                    {
                        standardFeaturesAsString.Append(" ");
                    }
                }

                return standardFeaturesAsString.ToString();
            }
            else
            {
                return "N/A";
            }
        }

        /// <summary>
        /// Compares two value types for being identical
        /// </summary>
        /// <param name="other">The  other standard field</param>
        /// <returns>True if identical <see cref="bool"/></returns>
        public bool Equals(StandardFeaturesBLE other)
        {
            return this == other;
        }

        /// <summary>
        /// Overrides Object.Equals(object) and compares if objects are equal or not
        /// </summary>
        /// <param name="obj">The  other standard field</param>
        /// <returns>True if identical <see cref="bool"/></returns>
        public override bool Equals(object obj)
        {
            return obj is StandardFeaturesBLE && (StandardFeaturesBLE)obj == this;
        }

        /// <summary>
        /// Equal sign for comparing two value types
        /// </summary>
        /// <param name="x">First one <see cref="StandardFeaturesBLE"/></param>
        /// <param name="y">Second one <see cref="StandardFeaturesBLE"/></param>
        /// <returns>True if identical <see cref="bool"/></returns>
        public static bool operator ==(StandardFeaturesBLE x, StandardFeaturesBLE y)
        {
            // Two default instances are equal. A default instance never equals a constructed one.
            // Otherwise the contents are compared, so arrays of different lengths differ.
            if (x.StandardFeaturesArray == null && y.StandardFeaturesArray == null)
            {
                return true;
            }

            return x.StandardFeaturesArray != null
                   && y.StandardFeaturesArray != null
                   && Enumerable.SequenceEqual(x.StandardFeaturesArray, y.StandardFeaturesArray);
        }

        /// <summary>
        /// Not Equal sign for comparing two value types
        /// </summary>
        /// <param name="x">First one <see cref="StandardFeaturesBLE"/></param>
        /// <param name="y">Second one <see cref="StandardFeaturesBLE"/></param>
        /// <returns>True if not equal <see cref="bool"/></returns>
        public static bool operator !=(StandardFeaturesBLE x, StandardFeaturesBLE y)
        {
            return !(x == y);
        }

        /// <summary>
        /// GetHashCode custom implementation based on standard features array
        /// </summary>
        /// <returns>Hash code <see cref="int"/></returns>
        public override int GetHashCode()
        {
            // The hash is the sum of value × 2^i. For example, {1, 2} gives 1 + 4 = 5. The maximum
            // for 9 bytes is 255 × 511 = 130305, so it cannot overflow. Equal contents always hash
            // equal, which matches ==.
            var hashCode = 0x0;
            if (this.StandardFeaturesArray != null)
            {
                for (var i = 0; i < this.NbOfStandardFeatures; i++)
                {
                    hashCode += this.StandardFeaturesArray[i] * ((int)Math.Pow(2d, i));
                }
            }

            return hashCode;
        }
    }
}
