/*
 * Reads a four-byte device id in platform byte order, 0 when the length differs, printed in
 * decimal.
 */
using System;

namespace BLE.HI.GN
{
	public class GNDevInfoDeviceID : PlatformProperty
	{
		public uint GetDevInfoDeviceID()
		{
			if (Data != null && Data.Length == 4)
			{
				return BitConverter.ToUInt32(Data, 0);
			}
			return 0;
		}

		public override string ToString() => GetDevInfoDeviceID().ToString();
	}
}
