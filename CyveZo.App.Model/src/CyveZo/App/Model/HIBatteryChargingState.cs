/*
 * Reports only whether a battery is charging or not.
 */
namespace Model
{
	public enum HIBatteryChargingState
	{
		/// <summary>
		/// Zero, so this is the default value.
		/// </summary>
		NotCharging,
		Charging
	}
}
