namespace CyveZo.App.HI
{
    using System.Diagnostics.CodeAnalysis;
    using System.Text;
    using System.Threading.Tasks;

    using CyveZo.App.HI.Platform;

    /// <summary>
    /// Property for UTF8-character string.
    /// </summary>
    public class StringProperty : PlatformProperty
    {
        /// <summary>
        /// Utility method to get string from an array of bytes.
        /// </summary>
        /// <param name="bytes">
        /// The bytes.
        /// </param>
        /// <returns>
        /// The string extracted from the array of bytes <see cref="string"/>.
        /// </returns>
        public static string GetStringFromBytes(byte[] bytes)
        {
            // Null, empty, or a leading zero byte give the empty string. Otherwise decoding stops
            // at the first zero byte, so {0x41, 0x42, 0x00, 0x43} gives "AB". Index 0 is already
            // known to be non-zero, so the scan starts at 1.
            if (bytes != null && bytes.Length > 0 && bytes[0] != 0)
            {
                int newSize = bytes.Length;
                for (int index = 1; index < bytes.Length; index++)
                {
                    if (bytes[index] == 0)
                    {
                        newSize = index;
                        break;
                    }
                }

                return Encoding.UTF8.GetString(bytes, 0, newSize);
            }
            else
            {
                return string.Empty;    // empty string signifies a valid, but empty value
            }
        }

        [ExcludeFromCodeCoverage]
        public static string GetNetworkAddressFromBytes(byte[] bytes)
        {
            // Gives colon-separated uppercase hex, such as "0A:1B". Null input throws.
            return System.BitConverter.ToString(bytes).Replace("-", ":");
        }

        /// <summary>
        /// Gets the string value.
        /// </summary>
        /// <returns>
        /// The string value <see cref="string" />.
        /// </returns>
        public virtual string GetString()
        {
            return GetStringFromBytes(this.Data);
        }

        /// <summary>
        /// Returns a string that represents the current property instance.
        /// </summary>
        /// <returns>
        /// A System.String containing the relative value of the corresponding property of the human instrument <see cref="string" />.
        /// </returns>
        public override string ToString()
        {
            return "\"" + this.GetString() + "\"";
        }

        /// <summary>
        /// Reads the string value
        /// </summary>
        /// <returns>
        /// Task indicating read completed - returns the actual string value - <see cref="Task{T}" />.
        /// </returns>
        public virtual async Task<string> ReadString()
        {
            // Refreshes Data from the device before decoding.
            await this.Read();
            return this.GetString();
        }

        /// <summary>
        /// Sets the string value.
        /// </summary>
        /// <param name="str">
        /// The string.
        /// </param>
        /// <returns>
        /// Task indicating write operation finished <see cref="Task"/>.
        /// </returns>
        public virtual async Task SetString(string str)
        {
            // Null is passed on unchanged. An empty string is sent as one zero byte, which
            // GetStringFromBytes reads back as empty. Other strings are sent without a terminator.
            if (str == null)
            {
                await this.Write(null);
            }
            else if (str.Length == 0)
            {
                await this.Write(new byte[1]);
            }
            else
            {
                await this.Write(Encoding.UTF8.GetBytes(str));
            }
        }
    }
}
