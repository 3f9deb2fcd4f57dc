/*
 * Builds an IDeviceInfo from a push notification handle string.
 */
namespace Gandalf.Managers
{
	using Cloud;

	public interface IDeviceInfoManager
	{
		IDeviceInfo CreateDeviceInfo(string pnsHandle);
	}
}
