/*
 * Callback carrying only the platform whose trusted bond state changed.
 */
namespace BLE.HI
{
	public delegate void TrustedBondStateChanged (IHIPlatform platform);
}
