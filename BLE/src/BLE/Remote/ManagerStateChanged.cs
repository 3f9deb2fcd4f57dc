/*
 * Callback receiving the new ManagerState of a remote channel.
 */
namespace BLE.Remote
{
	public delegate void ManagerStateChanged (ManagerState state);
}
