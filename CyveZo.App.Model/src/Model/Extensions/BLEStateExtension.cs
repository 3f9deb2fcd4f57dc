/*
 * Adds an extension that is true only when a BLEState is OFF or Unauthorized.
 */
using BLE;

namespace Model.Extensions
{
    public static class BLEStateExtension
    {
        public static bool IsOffOrUnauthorized(this BLEState state)
        {
            return (state == BLEState.OFF || state == BLEState.Unauthorized);
        }
    }
}
