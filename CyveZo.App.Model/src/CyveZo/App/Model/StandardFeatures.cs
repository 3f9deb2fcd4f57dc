/*
 * Wraps a StandardFeaturesBLE, a byte array of command ids with one slot per standard feature,
 * where 0xFF marks a disabled slot. In JSON the bytes appear only as the private "Features" list:
 * Newtonsoft builds the object through the dummy-parameter constructor and then the list setter
 * creates the wrapped instance. The public StandardFeaturesBLE getter and Clone build new
 * instances from the array, while the indexer reads and writes the wrapped instance directly.
 * Equality and hashing are delegated to the wrapped StandardFeaturesBLE.
 */
using Newtonsoft.Json;

using System;
using System.Collections.Generic;
using System.Text;

using BLE.HI;

namespace Model
{
    public class StandardFeatures
    {
        [JsonIgnore]
        private StandardFeaturesBLE standardFeaturesBLE;

        /// <summary>
        /// The getter returns a new list of the bytes; the setter builds a new StandardFeaturesBLE
        /// from the list, so a JSON round trip keeps the byte count.
        /// </summary>
        [JsonProperty("Features")]
        private List<Byte> StandardFeaturesList
        {
            get => new List<Byte>(standardFeaturesBLE.StandardFeaturesArray); 
            set => this.standardFeaturesBLE= new StandardFeaturesBLE(value.ToArray());
        }

        /// <summary>
        /// Constructs a new StandardFeaturesBLE from the array rather than handing out the wrapped
        /// instance.
        /// </summary>
        [JsonIgnore]
        public StandardFeaturesBLE StandardFeaturesBLE
        {
            get => new StandardFeaturesBLE(standardFeaturesBLE.StandardFeaturesArray);
        }

        [JsonIgnore]
        public byte NbOfStandardFeatures
        {
            get => standardFeaturesBLE.NbOfStandardFeatures;
        }

        /// <summary>
        /// The platform is inferred only from the slot count: 8 means P5P6 and 9 means Dooku.
        /// </summary>
        [JsonIgnore]
        public bool IsP5P6
        {
            get => NbOfStandardFeatures == NbOfStandardFeaturesP5P6;
        }
        [JsonIgnore]

        public bool IsDooku
        {
            get => NbOfStandardFeatures == NbOfStandardFeaturesDooku;
        }

        /// <summary>
        /// Does no count check itself; the static Default below validates the count before calling
        /// it.
        /// </summary>
        internal StandardFeatures(byte nbOfStandardFeatures)
        {
            this.standardFeaturesBLE = StandardFeaturesBLE.Default(nbOfStandardFeatures);
        }

        /// <summary>
        /// Leaves standardFeaturesBLE null; it is set only when the "Features" property is
        /// deserialized afterwards.
        /// </summary>
        [JsonConstructor]
        public StandardFeatures(int dummy)   // Dummy parameter is a work around to have parameterized constructor
        {

        }

        /// <summary>
        /// Copies the first NbOfStandardFeatures bytes of the given array into an array from
        /// StandardFeaturesBLE.Default of the same count; BlockCopy counts bytes, which equals
        /// elements for a byte array.
        /// </summary>
        public StandardFeatures(StandardFeaturesBLE standardFeaturesBLEParam)
        {
            var nbOfStandardFeatures = standardFeaturesBLEParam.NbOfStandardFeatures;
            this.standardFeaturesBLE = StandardFeaturesBLE.Default(nbOfStandardFeatures);
            Buffer.BlockCopy(standardFeaturesBLEParam.StandardFeaturesArray, 0, standardFeaturesBLE.StandardFeaturesArray, 0, nbOfStandardFeatures);
        }

        public const int NbOfStandardFeaturesP5P6 = 8;
        public const int NbOfStandardFeaturesDooku = 9;
        public const byte StandardFeatureDisabled = 0xFF;

        /// <summary>
        /// Only 8 or 9 are accepted; for example Default(10) throws ArgumentException.
        /// </summary>
        public static StandardFeatures Default(byte nbOfStandardFeatures)
        {
            if (nbOfStandardFeatures != NbOfStandardFeaturesP5P6 && nbOfStandardFeatures != NbOfStandardFeaturesDooku)
                throw new ArgumentException("Number of standard features must be either 8 or 9");
            return new StandardFeatures(nbOfStandardFeatures);
        }

        public StandardFeatures Clone()
        {
            return new StandardFeatures(this.standardFeaturesBLE);
        }

        /// <summary>
        /// True only when an array exists and the count is 8 or 9; any other count is reported as
        /// false rather than thrown.
        /// </summary>
        public bool SanityCheck()
        {
            if (standardFeaturesBLE.StandardFeaturesArray == null)
                return false;
            if (NbOfStandardFeatures != NbOfStandardFeaturesP5P6 && NbOfStandardFeatures != NbOfStandardFeaturesDooku)
                return false;
            return true;
        }

        /// <summary>
        /// Reads and writes the wrapped instance in place, so changes stay in this object, unlike
        /// changes made through the StandardFeaturesBLE getter's result.
        /// </summary>
        public Byte this[int index] {
            get
            {
                return standardFeaturesBLE[index];
            }
            set
            {
                standardFeaturesBLE[index] = value;
            }
        }

        /// <summary>
        /// Writes each slot as "0x" plus two hex digits, or "----" for a disabled slot, separated
        /// by single spaces; for example bytes 0x01, 0xFF, 0x1A give "(0x01 ---- 0x1A)".
        /// </summary>
        public override string ToString()
        {
            StringBuilder stringBuilder = new StringBuilder();
            stringBuilder.Append("(");
            for (Byte index = 0; index < NbOfStandardFeatures; index++)
            {
                var val = standardFeaturesBLE[index];
                if (val != StandardFeatureDisabled)
                    stringBuilder.AppendFormat("0x{0}", val.ToString("X2"));
                else
                    stringBuilder.Append("----");
                if (index < NbOfStandardFeatures - 1)
                    stringBuilder.Append(" ");
            }
            stringBuilder.Append(")");
            return stringBuilder.ToString();
        }

        /// <summary>
        /// Returns the lowest slot holding the command id, or -1 when no slot does.
        /// </summary>
        public int FindIndexOfFeatureWithCommandId(Byte commandId)
        {
            int index = -1;
            for (int i = 0; i < NbOfStandardFeatures; i++)
            {
                if (standardFeaturesBLE[i] == commandId)
                {
                    index = i;
                    break;
                }
            }
            return index;
        }

        /// <summary>
        /// Gives the lowest slot holding 0xFF, or -1 when every slot is in use.
        /// </summary>
        public int FindIndexOfDisabledFeature()
        {
            return FindIndexOfFeatureWithCommandId(StandardFeatures.StandardFeatureDisabled);
        }

        /// <summary>
        /// After the null and same-reference shortcuts, the result is whatever
        /// StandardFeaturesBLE's == operator returns for the two wrapped instances.
        /// </summary>
        public bool Equals(StandardFeatures other)
        {
            if (other == null)
                return false;

            if (ReferenceEquals(this, other))
                return true;

            return this.standardFeaturesBLE == other.standardFeaturesBLE;
        }

        public override bool Equals(object obj)
        {
            var other = obj as StandardFeatures;
            return other != null && Equals(other);
        }

        /// <summary>
        /// With either side null, object.Equals is true only when both are null.
        /// </summary>
        public static bool operator ==(StandardFeatures lhs, StandardFeatures rhs)
        {
            // check for lhs being null if lhs is a null reference, call Object.ReferenceEquals to avoid infinite loop
            if (((object)lhs == null) || ((object)rhs == null))
                return object.Equals(lhs, rhs);
            return lhs.Equals(rhs);
        }

        public static bool operator !=(StandardFeatures lhs, StandardFeatures rhs)
        {
            // check for lhs being null if lhs is a null reference, call Object.ReferenceEquals to avoid infinite loop
            if (((object)lhs == null) || ((object)rhs == null))
                return !object.Equals(lhs, rhs);
            return !lhs.Equals(rhs);
        }

        /// <summary>
        /// Uses the wrapped instance's hash, matching Equals, which also compares the wrapped
        /// instances.
        /// </summary>
        public override int GetHashCode()
        {
            return this.standardFeaturesBLE.GetHashCode();
        }
    }
}
