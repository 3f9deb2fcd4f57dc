/*
 * Remote link states; PoweredOn aliases CONNECTED, so both equal two.
 */
namespace BLE.Remote
{
    public enum ManagerState
    {
		DISCONNECTED,
		CONNECTING,
		CONNECTED,
		PoweredOn = CONNECTED
    }
}
