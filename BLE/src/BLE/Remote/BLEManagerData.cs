/*
 * Callback carrying a command name and its payload bytes from a remote channel.
 */
namespace BLE.Remote
{
	public delegate void BLEManagerData(string command, byte[] data);
}
