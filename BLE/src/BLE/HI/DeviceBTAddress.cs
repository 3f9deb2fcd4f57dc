/*
 * Reads a 6-byte address as a number and prints it as 0x plus 12 hex digits.
 */
using System;
namespace BLE.HI
{
    public class DeviceBTAddress : PlatformProperty
    {
		public ulong GetBTAddress()
		{
			if (Data != null && Data.Length == 6)
			{
				// Padding to 8 bytes lets ToUInt64 read it, in the machine's byte order. Any
				// length other than 6 returns 0.
				byte[] btAddrArr = new byte[8];
				Array.Copy(Data, 0, btAddrArr, 0, 6);
				return BitConverter.ToUInt64(btAddrArr, 0);
			}
			return 0;
		}

		public override string ToString()
		{
			return "0x" + GetBTAddress().ToString("X12");
		}
	}
}
