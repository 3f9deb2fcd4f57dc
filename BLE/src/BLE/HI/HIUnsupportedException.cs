/*
 * Device exception with no behavior of its own; each of its three constructors passes its
 * arguments straight to BLEDeviceException.
 */
using System;

namespace BLE.HI
{
	public class HIUnsupportedException : BLEDeviceException
	{
		public HIUnsupportedException(IBLEDevice device)
			: base(device)
		{
		}

		public HIUnsupportedException(IBLEDevice device, string message)
			: base(device, message)
		{
		}

		public HIUnsupportedException(IBLEDevice device, string message, Exception innerException)
			: base(device, message, innerException)
		{
		}
	}
}
