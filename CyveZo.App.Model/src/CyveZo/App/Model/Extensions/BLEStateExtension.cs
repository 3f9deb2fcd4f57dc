using CyveZo.App.BLE;

namespace CyveZo.App.Model.Extensions
{
    public static class BLEStateExtension
    {
        public static bool IsOffOrUnauthorized(this BLEState state)
        {
            // Only Off, TurningOff and Unauthorized count; every other state returns false.
            return state == BLEState.Off || state == BLEState.TurningOff || state == BLEState.Unauthorized;
        }
    }
}
