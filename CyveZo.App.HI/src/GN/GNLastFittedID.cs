/*
 * Reads the characteristic's bytes as one 64-bit identifier and derives a timestamp and an FSW
 * version string from it through LastFittedIDUtility. Writing goes the other way: the 64-bit value
 * is turned into bytes with BitConverter.
 */
using System;
using System.Threading.Tasks;

namespace BLE.HI.GN
{
    public class GNLastFittedID : ByteArrayProperty
    {
        public ulong GetLastFittedID()
        {
            // If there is no data, or its length is anything but 8 bytes, the result is 0, and
            // that 0 is passed on unchanged to the timestamp and version getters.
            if (Data != null && Data.Length == 8)
            {
                return BitConverter.ToUInt64(Data, 0);
            }
            return 0;
        }
        public UInt32 GetLastFittedIDTimestamp()
        {
            return LastFittedIDUtility.ExtractTimestampFromLastFittedID(GetLastFittedID());
        }
        public String GetLastFittedIDFSWVersion()
        {
            return LastFittedIDUtility.ExtractFSWVersionFromLastFittedID(GetLastFittedID());
        }

        public async Task SetLastFittedID(ulong lastFittedID)
        {
            // BitConverter.GetBytes produces 8 bytes in the machine's byte order, which matches
            // the ToUInt64 used when reading back.
            await Write(BitConverter.GetBytes(lastFittedID));
        }

        public override string ToString()
        {
            return String.Format("Timestamp  : {0}\nFSW Version: {1}", GetLastFittedIDTimestamp(), GetLastFittedIDFSWVersion());
        }
    }
}
