/*
 * Reads or decodes the streaming balance status from the first data byte, giving
 * StreamNotAvailable when no data is held.
 */
using System;
using System.Threading.Tasks;
using CyveZo.XPlatform.BleIdentifier;

namespace BLE.HI.GN
{
    public class GNStreamBalanceStatus : PlatformProperty
    {
        public async Task<StreamingBalanceStatus> ReadStreamingBalanceStatus()
        {
            await Read();
            return StreamingBalanceStatus;
        }

        public StreamingBalanceStatus StreamingBalanceStatus
        {
            get
            {
                if ((Data == null) || (Data.Length < 1))
                {
                    return StreamingBalanceStatus.StreamNotAvailable;
                }
                // Any byte value is cast as is, so values without a named member still pass
                // through, and ToString prints them as numbers.
                return (StreamingBalanceStatus)Data[0];
            }
        }

        public override string ToString()
        {
            return $"{StreamingBalanceStatus}";
        }
    }
}
