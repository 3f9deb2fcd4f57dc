/*
 * Reports whether a BatterySize is Rechargeable; every other value yields false.
 */
namespace CyveZo.App.Model
{
    using CyveZo.XPlatform.BleIdentifier;

    public static class BatterySizeExtension
    {
        public static bool IsRechargeableBattery(this BatterySize batterySize)
        {
            return (batterySize == BatterySize.Rechargeable);
        }
    }
}
