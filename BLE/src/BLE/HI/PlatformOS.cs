/*
 * Host operating system kinds, reported by IBLEManager.Platform.
 */
namespace BLE.HI
{
	public enum PlatformOS
	{
         Android,
         iOS,
         Remote,
		 MacOS,
		 CPD
	}
}
