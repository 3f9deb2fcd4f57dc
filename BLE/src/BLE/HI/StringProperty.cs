using System;
using System.Text;
using System.Threading.Tasks;

namespace BLE.HI
{
    /// <summary>
    /// <para>A NULL-terminated string.</para>
    /// <para>Unicode is encoded using UTF-8.</para>
    /// </summary>
    public class StringProperty : PlatformProperty
    {
        public StringProperty() : base()
        {
        }

        /// <summary>
        /// Formats bytes as colon-separated hex in array order, for example {0x0A,0xFF} gives
        /// "0A:FF".
        /// </summary>
        public static string GetNetworkAddressFromBytes(byte[] bytes)
        {
            return BitConverter.ToString(bytes).Replace("-", ":");
        }

        public static string GetStringFromBytes(byte[] bytes)
        {
            // Null, empty or a leading zero all decode to "".
            if (bytes != null && bytes.Length > 0 && bytes[0] != 0)
            {
                Encoding encoding = Encoding.UTF8;
                int endIndex = bytes.Length;
                for (int i = 1; i < bytes.Length; ++i)
                {
                  if (bytes[i] == 0)
                  {
                    endIndex = i;
                    break;
                  }
                }
                return encoding.GetString(bytes, 0, endIndex);
            }
            return "";
        }

        /// <summary>Decodes the last data read, up to the NULL-terminator, as a string</summary>
        /// <returns>Returns an empty string if the string is empty.</returns>
        public virtual string GetString()
        {
          return GetStringFromBytes(Data);
        }

        public override string ToString()
        {
            return "\"" + GetString() + "\"";
        }

        /// <summary>
        /// Get the string from the hearing instrument
        /// </summary>
        /// <returns>
        /// The string value
        /// </returns>
        public virtual async Task<string> ReadString()
        {
            await Read();
            return GetString();
        }

        /// <summary>
        /// null writes null, and "" writes a single zero byte so the device receives an empty
        /// terminated string. Other strings are sent without a terminator.
        /// </summary>
        public virtual async Task SetString(string str)
        {
            if (str == null)
                await Write(null);
            else if (str.Length == 0)
                await Write(new byte[1]);
            else
                await Write(Encoding.UTF8.GetBytes(str));
        }
    }
}
