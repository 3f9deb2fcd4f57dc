/*
 * Battery level reported by a platform; OK aliases Normal, both zero.
 */
namespace BLE.HI
{
	public enum HIPlatformBatteryLevel
	{
		Normal = 0x00,
		Low = 0x01,
		Critical = 0x02,
		OK = Normal
	}
}
