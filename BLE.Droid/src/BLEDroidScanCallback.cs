using Android.Bluetooth.LE;

namespace BLE.Droid
{
	/// <summary>
	/// Hands each scan result to the manager with its raw advertisement and flags (-1 when the
	/// advertisement has no flags field).
	/// </summary>
	internal class BLEDroidScanCallback : ScanCallback
	{
		private readonly BLEDroidManager _manager;

		public BLEDroidScanCallback(BLEDroidManager manager)
		{
			_manager = manager;
		}

		public override void OnScanResult(ScanCallbackType callbackType, ScanResult result)
		{
			_manager.OnLeScan(result.Device, result.Rssi, result.ScanRecord?.GetBytes(), result.ScanRecord?.AdvertiseFlags ?? -1);
		}
	}
}
