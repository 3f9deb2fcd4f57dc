/*
 * Bit flags for characteristic capabilities; each member is one bit, so Read | Notify combines to
 * 0x12.
 */
using System;
namespace BLE
{
	[Flags]
	public enum BLEProperty : ulong
	{
		Broadcast = 0x01,
		Read = 0x02,
		WriteWithoutResponse = 0x04,
		Write = 0x08,
		Notify = 0x10,
		Indicate = 0x20,
		AuthenticatedSignedWrites = 0x40,
		ExtendedProperties = 0x80,
		NotifyEncryptionRequired = 0x100,
		IndicateEncryptionRequired = 0x200,
	}
}
