/*
 * Callback receiving the platform and its new connection state.
 */
namespace BLE.HI
{
	public delegate void ConnectionStateChanged (IHIPlatform platform, HIPlatformConnectionState state);
}
