/*
 * Bit flags for handle operations; Read is zero, so a value with no bits set means Read.
 */
using System;
namespace BLE.HI
{
	[Flags]
	public enum PlatformHandleOperation
	{
		Read = 0x00,
		Write = 0x01,
		Notify = 0x02
	}
}
