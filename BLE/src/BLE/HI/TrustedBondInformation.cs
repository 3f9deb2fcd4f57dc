/*
 * Holds an app index and its shared secret and converts them to and from a hex string. Serialize
 * writes the index as two uppercase hex digits, followed by two digits for each secret byte, and
 * Deserialize reverses this. Equality and hashing compare the secret by content through its
 * BitConverter text, so two instances built from the same string are equal.
 */
using System;
using System.Linq;
using Common.Logging;

namespace BLE.HI
{
    /// <summary>
    /// TrustedBond Key Information - Contains the result from performing the V2 pairing process.
    /// </summary>
    public struct TrustedBondInformation
    {
        public TrustedBondInformation(byte appIndex, byte[] appSecret)
        {
            this.SharedAppIndex = appIndex;
            this.SharedAppSecret = appSecret;
        }

        /// <summary>
        /// Takes the index from the first byte of the response and the secret from the key
        /// handler's SharedAppKey.
        /// </summary>
        internal TrustedBondInformation(byte[] fromResponse, HI.P6TrustKeyHandler tk)
        {
            this.SharedAppIndex = fromResponse[0];
            this.SharedAppSecret = tk.SharedAppKey;
        }

        /// <summary>
        /// Shared App Index - The Restricted App ID for the App in question.
        /// </summary>
        public byte SharedAppIndex { get; set; }

        /// <summary>
        /// Shared App Secret / Key - The peer's app key associated with the App Index
        /// </summary>
        public byte[] SharedAppSecret { get; set; }

        public string Serialize()
        {
            // Example: index 3 with secret {0xAB, 0x01} gives 03AB01.
            string hex = this.SharedAppIndex.ToString("X2");
            foreach (byte b in this.SharedAppSecret)
            {
                hex += b.ToString("X2");
            }
            return hex;
        }

        public static TrustedBondInformation Deserialize(string data)
        {
            // Requires an even length of at least four, that is an index byte plus at least one
            // key byte; shorter or odd input yields a default instance instead of an exception,
            // while non-hex characters still make Convert.ToByte throw.
            if (data.Length >= 4 && (data.Length % 2) == 0)
            {
                string hexByte = data.Substring(0, 2); // Read the Index
                byte index = Convert.ToByte(hexByte, 16);
                int keyLen = (data.Length - 2) / 2;
                byte[] key = new byte[keyLen];
                for (int i = 0; i < keyLen; i++)
                {
                    // Key byte i sits at characters 2i+2 and 2i+3, right after the two index
                    // characters.
                    int loc = (i + 1) * 2;
                    hexByte = data.Substring(loc, 2);
                    key[i] = Convert.ToByte(hexByte, 16);
                }
                return new TrustedBondInformation(index, key);
            }
            return new TrustedBondInformation();
        }

        public static bool operator ==(TrustedBondInformation i1, TrustedBondInformation i2)
        {
            if (i1.SharedAppIndex != i2.SharedAppIndex)
                return false;

            // Comparing the BitConverter text, such as AB-01, compares the secrets byte by byte; a
            // null secret is read as empty.
            string thisKey = BitConverter.ToString(i1.SharedAppSecret ?? new byte[0]);
            string otherKey = BitConverter.ToString(i2.SharedAppSecret ?? new byte[0]);

            return thisKey == otherKey;
        }

        public static bool operator !=(TrustedBondInformation i1, TrustedBondInformation i2)
        {
            return !(i1 == i2);
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;

            if (ReferenceEquals(this, obj))
                return true;

            if (obj.GetType() != typeof(TrustedBondInformation))
                return false;

            TrustedBondInformation other = (TrustedBondInformation)obj;
            // Compares the secrets by content, like the == operator.
            return this == other;
        }

        public override int GetHashCode()
        {
            // Built from the same index and secret text that == compares, so equal values hash
            // alike.
            return SharedAppIndex.GetHashCode() ^ BitConverter.ToString(SharedAppSecret ?? new byte[0]).GetHashCode();
        }
    }
}
