
/*
 * Reads byte 0 of the cached value as the battery level, or 0 when nothing is cached.
 */
namespace BLE.HI.GN {
    public class GNBatteryLevel : PlatformProperty {

        public byte GetBatteryLevel() {
            if (Data != null && Data.Length > 0) {
                return Data[0];
            }
            return 0;
        }

        public override string ToString() => GetBatteryLevel().ToString();
    }
}
