/*
 * Parameterless callback signalling that a remote manager link disconnected.
 */
namespace BLE.Remote
{
	public delegate void BLEManagerDisconnected();
}
