/*
 * Defines the result values of a pairing flow error check, plus a flag set for holding several
 * error conditions at once.
 */
namespace Gandalf.Accessory.Pairing.ErrorDetection
{
	using System;
	using Gandalf.Accessory.Pairing.Interfaces;
	using Gandalf.Managers;
	using Common;

	public enum AccessoryPairingFlowError
	{
		OK,
		BluetoothIsOff,
		BluetoothPermissionNotGiven,
		FailedHIsDisconnected,
	}

	/// <summary>
	/// Each value is its own bit, so flags combine: BLEOff | HIsDisconnected is 1 + 4 = 5, and None
	/// is 0.
	/// </summary>
	[Flags]
	public enum AccessoryPairingFlowErrorReporterFlags
	{
		None = 0,
		BLEOff = 1 << 0,
		BLEPermissionDenied = 1 << 1,
		HIsDisconnected = 1 << 2
	}
}
