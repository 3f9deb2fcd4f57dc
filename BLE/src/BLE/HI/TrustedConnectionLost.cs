/*
 * Callback for IHIPlatform.OnLostTrustedConnection, carrying only the affected platform.
 */
namespace BLE.HI
{
	public delegate void TrustedConnectionLost (IHIPlatform platform);
}
