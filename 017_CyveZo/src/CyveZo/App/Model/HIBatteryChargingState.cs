namespace CyveZo.App.Model
{
	public enum HIBatteryChargingState
	{
		NotCharging,
		Charging
	}
}
