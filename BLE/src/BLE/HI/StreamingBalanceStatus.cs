/*
 * Streaming link status, from unavailable through searching to connected, values 0 to 3.
 */
namespace BLE.HI
{
	public enum StreamingBalanceStatus
	{
		StreamNotAvailable = 0,
		StreamSearching = 1,
		StreamNotConnected = 2,
		StreamConnected = 3
	}
}
