/*
 * Exposes a four-byte debug value as an unsigned integer in platform byte order, with 0 as the
 * default.
 */
using System;
using System.Text;
using System.Threading.Tasks;

namespace BLE.HI.GN
{
	public class GNDebugInfo : PlatformProperty
	{
		public uint GetDebugInfo()
		{
			if (Data != null && Data.Length == 4)
			{
				return BitConverter.ToUInt32(Data, 0);
			}
			return 0;
		}

		public override string ToString()
		{
			// Eight hex digits, e.g. 42 renders as 0x0000002A.
			return "0x" + GetDebugInfo().ToString("X8");
		}

		public async Task SetDebugInfo(uint debugInfo)
		{
			await Write(BitConverter.GetBytes(debugInfo));
		}
	}
}
