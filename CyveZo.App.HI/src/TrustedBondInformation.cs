namespace CyveZo.App.HI
{
    /// <summary>
    /// Representation of trusted bond information.
    /// </summary>
    public struct TrustedBondInformation
    {
        public TrustedBondInformation(byte appIndex, byte[] appSecret)
        {
            this.SharedAppIndex = appIndex;
            this.SharedAppSecret = appSecret;
        }

        /// <summary>
        /// Internal constructor based on a response from a hi.
        /// </summary>
        /// <param name="fromResponse">
        /// The response from HI.
        /// </param>
        /// <param name="tk">
        /// The key handler.
        /// </param>
        internal TrustedBondInformation(byte[] fromResponse, P6TrustKeyHandler tk)
        {
            // Only the first response byte is used. The secret is the handler's SharedAppKey array
            // itself, so GenerateKeys must have run first.
            this.SharedAppIndex = fromResponse[0];
            this.SharedAppSecret = tk.SharedAppKey;
        }

        /// <summary>
        /// Gets or sets the shared app index.
        /// </summary>
        /// <returns>
        /// The shared app index <see cref="byte" />
        /// </returns>
        public byte SharedAppIndex { get; set; }

        /// <summary>
        /// Gets or sets the shared app secret.
        /// </summary>
        /// <returns>
        /// The shared app secret <see cref="byte[]" />
        /// </returns>
        public byte[] SharedAppSecret { get; set; }

        /// <summary>
        /// Serialize the information into a textual value.
        /// </summary>
        /// <returns>
        /// Textual representation of the trusted bond <see cref="string" />.
        /// </returns>
        public string Serialize()
        {
            // Produces two uppercase hex digits for the index, then two per secret byte. For
            // example, index 3 with secret {0xAB, 0x01} gives "03AB01". A null secret throws.
            var result = this.SharedAppIndex.ToString("X2");
            foreach (var secretByte in this.SharedAppSecret)
            {
                result = result + secretByte.ToString("X2");
            }

            return result;
        }

        /// <summary>
        /// Deserialize a textual representation into a trusted bond.
        /// </summary>
        /// <param name="data">
        /// Textual representation of the trusted bond.
        /// </param>
        /// <returns>
        /// The trusted bond <see cref="TrustedBondInformation" />.
        /// </returns>
        public static TrustedBondInformation Deserialize(string data)
        {
            // Needs an even length of at least 4, meaning at least one secret byte. Anything
            // shorter or odd gives a default bond with index 0 and a null secret. Non-hex text
            // throws FormatException, and null data throws.
            if (data.Length >= 4 && (data.Length % 2 == 0))
            {
                var src = data.Substring(0, 2);
                var appIndex = System.Convert.ToByte(src, 16);
                var secretLength = (data.Length - 2) / 2;
                var appSecret = new byte[secretLength];
                for (int index = 0; index < secretLength; index++)
                {
                    var startIndex = ((index + 1) * 2);
                    src = data.Substring(startIndex, 2);
                    appSecret[index] = System.Convert.ToByte(src, 16);
                }

                return new TrustedBondInformation(appIndex, appSecret);
            }
            else
            {
                return new TrustedBondInformation();
            }
        }

        public static bool operator ==(TrustedBondInformation i1, TrustedBondInformation i2)
        {
            // Compares secrets by content. A null secret and an empty one compare equal.
            if (i1.SharedAppIndex == i2.SharedAppIndex)
            {
                // Apple simulator return IsNullOrWhiteSpace when checking a byte array for being null or white space - so we compare as strings instead of byte array
                return System.BitConverter.ToString(i1.SharedAppSecret ?? new byte[0]) == System.BitConverter.ToString(i2.SharedAppSecret ?? new byte[0]);
            }

            return false;
        }

        public static bool operator !=(TrustedBondInformation i1, TrustedBondInformation i2)
        {
            return !(i1 == i2);
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            if (obj.GetType() != typeof(TrustedBondInformation))
            {
                return false;
            }

            var p = (TrustedBondInformation)obj;
            return this == p;
        }

        public override int GetHashCode()
        {
            return this.SharedAppIndex.GetHashCode() ^ System.BitConverter.ToString(this.SharedAppSecret ?? new byte[0]).GetHashCode();
        }
    }
}
