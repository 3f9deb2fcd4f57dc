/*
 * States of a remote device, covering connection, discovery, advertising and being gone.
 */
namespace BLE
{
	public enum BLEDeviceState
	{
		Disconnected,
		Connecting,
		Connected,
		Discovered,
		Advertising,
		Gone
	}
}
