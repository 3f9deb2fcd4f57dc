using Gandalf.Managers;
using Cloud;

namespace Gandalf.Droid.Platform.Cloud
{
	public class DroidDeviceInfoManager : IDeviceInfoManager
	{
		public DroidDeviceInfoManager()
		{
		}
	}
}
