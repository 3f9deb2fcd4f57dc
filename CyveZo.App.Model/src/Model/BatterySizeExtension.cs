/*
 * Offers a boolean test on the BLE battery size enum that is true only for the Rechargeable value
 * and false for every other size.
 */
namespace Model
{
    public static class BatterySizeExtension
    {
        public static bool IsRechargeableBattery(this CyveZo.XPlatform.BleIdentifier.BatterySize batterySize)
        {
            bool isRechargeable = false;
            if(batterySize == CyveZo.XPlatform.BleIdentifier.BatterySize.Rechargeable)
            {
                isRechargeable = true;
            }
            return isRechargeable;
        }
    }
}
