using Android.Content;

namespace BLE.Droid
{
	/// <summary>
	/// Hands the adapter and bond broadcasts the manager registered for on to the manager.
	/// </summary>
	internal class BluetoothStateListener : BroadcastReceiver
	{
		private readonly BLEDroidManager _manager;

		public BluetoothStateListener(BLEDroidManager manager)
		{
			_manager = manager;
		}

		public override void OnReceive(Context context, Intent intent)
		{
			_manager.OnReceive(context, intent);
		}
	}
}
