/*
 * Turns a 6-byte address property into an integer and a hex string.
 */
using System;
using CyveZo.App.HI.Platform;

namespace CyveZo.App.HI.Device
{
    public class DeviceBTAddress : PlatformProperty
    {

        public UInt64 GetBTAddress()
        {
            if (Data!=null && Data.Length == 6)
            {
                // Pads to eight bytes so BitConverter can read a UInt64; any length other than six
                // gives 0, printed as 0x000000000000.
                var bytes = new Byte[8];
                System.Array.Copy(Data, 0, bytes, 0, 6);
                return  (BitConverter.ToUInt64(bytes, 0));
            }

            return 0ul;
        }

        public override string ToString()
        {
            return "0x" + GetBTAddress().ToString("X12");
        }
    }
}
