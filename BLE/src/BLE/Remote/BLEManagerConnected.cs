/*
 * Parameterless callback signalling that a remote manager link connected.
 */
namespace BLE.Remote
{
	public delegate void BLEManagerConnected ();
}
