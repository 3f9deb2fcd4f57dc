/*
 * Reads or decodes the stream type from the first data byte, defaulting to NoMixIn when no data is
 * held; the byte is cast to the enum without a range check.
 */
using System;
using System.Threading.Tasks;

namespace BLE.HI.GN
{
    public class GNStreamType : PlatformProperty
    {
        public async Task<StreamType> ReadStreamType()
        {
            await Read();
            return StreamType;
        }

        public StreamType StreamType
        {
            get
            {
                if ((Data == null) || (Data.Length < 1))
                {
                    return StreamType.NoMixIn;
                }
                return (StreamType)Data[0];
            }
        }

        public override string ToString()
        {
            return $"{StreamType}";
        }
    }
}
