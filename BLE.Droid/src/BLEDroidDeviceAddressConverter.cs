using System;
using System.Linq;
using Android.Bluetooth;

namespace BLE.Droid
{
	/// <summary>
	/// Android names a device by its address; the BLE layer by a UUID. The UUID holds the six
	/// address bytes in its last six bytes and zeros before them, so each converts back.
	/// </summary>
	internal static class BLEDroidDeviceAddressConverter
	{
		public static Guid DeviceToUuid(BluetoothDevice device)
		{
			return Guid.Parse("00000000-0000-0000-0000-" + device.Address.Replace(":", ""));
		}

		/// <summary>
		/// Android wants the address in upper case, with colons.
		/// </summary>
		public static string GuidToAddress(Guid uuid)
		{
			string hex = uuid.ToString("N").Substring(20).ToUpperInvariant();
			return string.Join(":", Enumerable.Range(0, 6).Select(i => hex.Substring(i * 2, 2)));
		}
	}
}
