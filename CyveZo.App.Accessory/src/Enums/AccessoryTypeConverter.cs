/*
 * Maps a raw BLE identifier byte to an accessory type; only 0x0F and 0x10 are recognised, and
 * every other byte yields AccessoryType.Unknown.
 */
namespace CyveZo.App.Accessory.Enums {

    public static class AccessoryTypeConverter
    {
        internal static AccessoryType BleIdentifierToAccessoryType(byte bleId)
        {
            switch (bleId)
            {
                case 0x0F:
                    return AccessoryType.TvStreamer3;
                case 0x10:
                    return AccessoryType.MultiMic;
            }
            return AccessoryType.Unknown;
        }
    }
}
