/*
 * Decodes the cached two-byte value as an unsigned 16-bit identifier in host byte order and prints
 * it in decimal.
 */
using System;

namespace BLE.HI.GN
{
	public class GNDevInfoPrivateLabelID : PlatformProperty
	{
		public ushort GetDevInfoPrivateLabelID()
		{
			// Requires exactly 2 bytes; otherwise 0.
			if (Data != null && Data.Length == 2)
			{
				return BitConverter.ToUInt16(Data, 0);
			}
			return 0;
		}

		public override string ToString() => GetDevInfoPrivateLabelID().ToString();
	}
}
