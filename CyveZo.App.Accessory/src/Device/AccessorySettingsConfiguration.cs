/*
 * Holds the byte layout of the 52-byte settings block and the allowed ranges for editable
 * settings. The class only declares these values and does not enforce them.
 */
namespace CyveZo.App.Accessory.Device
{
    public class AccessorySettingsConfiguration
    {
        public static int DeviceNameMaxByteLength => 20;
        public static int BroadcastCodeMinByteLength => 4;
        public static int BroadcastCodeMaxByteLength => 16;
        public static int VolumeMinValue => -24;
        public static int VolumeMaxValue => 18;
        /// <summary>
        /// Volume runs from -24 to 18 in steps of 3, giving 15 possible levels.
        /// </summary>
        public static int VolumeIncrement => 3;
        public static int DelayMinValue => 0;
        public static int DelayMaxValue => 240;
        /// <summary>
        /// Delay runs from 0 to 240 in steps of 10, giving 25 possible values.
        /// </summary>
        public static int DelayIncrement => 10;

        public static int StreamModeReadStart => 1;
        public static int StreamModeReadLength => 1;
        public static int BigEncryptionEnabledReadStart => 9;
        public static int BigEncryptionEnabledReadLength => 1;
        public static int BroadcastCodeReadStart => 10;
        public static int BroadcastCodeReadLength => 16;
        public static int DeviceNameReadStart => 26;
        /// <summary>
        /// The name field spans bytes 26 to 46, and the broadcast code before it spans bytes 10 to
        /// 25.
        /// </summary>
        public static int DeviceNameReadLength => 20 + 1; // 20 + null terminator
        public static int VolumeReadStart => 48;
        public static int VolumeReadLength => 1;
        public static int DelayReadStart => 50;
        public static int DelayReadLength => 2;
        public static int SettingsLength => 52;
    }
}
