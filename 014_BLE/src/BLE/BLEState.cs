namespace BLE
{
	/// <summary>
	/// State of the local Bluetooth adapter.
	/// </summary>
	public enum BLEState
	{
		Unknown,
		Off,
		On,
		Unauthorized
	}
}
