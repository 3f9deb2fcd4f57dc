/*
 * Holds a 16-bit timestamp and a raw ADL byte payload, and renders both as text for logs;
 * Default() gives timestamp 0 and no payload.
 */
namespace CyveZo.App.Model
{
    using System;
    public class ADLInfo
    {
        public ushort Timestamp { get; set; }

        public byte[] ADLData { get; set; }

        public ADLInfo(ushort timestamp, byte[] adlData)
        {
            Timestamp = timestamp;
            ADLData = adlData;
        }

        public static ADLInfo Default()
        {
            return new ADLInfo(0, null);
        }

        private static string ByteArrayToString(byte[] ba)
        {
            // A null payload, as from Default(), prints as an empty string.
            if (ba == null)
            {
                return "";
            }
            else
            {
                // BitConverter gives "0A-FF" for bytes 0x0A, 0xFF, and swapping the dashes gives
                // "0A:FF".
                return BitConverter.ToString(ba).Replace("-", ":");
            }
        }

        public override string ToString()
        {
            return $"(Timestamp={Timestamp}, ADLData=\"{ByteArrayToString(ADLData)}\")";
        }
    }
}
