/*
 * Immutable holder for accessory settings decoded from a configuration block by
 * AccessoryDeviceHelper.GetAccessorySettings; each property is set once in the constructor and has
 * only a getter.
 */
namespace CyveZo.App.Accessory.DataModels
{
    public class AccessorySettings 
    {
        public bool? StereoEnabled { get; }
        public bool? EncryptionEnabled { get; }
        public int? SoundDelay { get; }
        public string DeviceName { get; }
        public int? Volume { get; }
        public string BroadcastCode { get; }

        /// <summary>
        /// Arguments are stored exactly as given; no range or length checks happen here.
        /// </summary>
        public AccessorySettings(bool? stereoEnabled, bool? encryptionEnabled, int? soundDelay, string deviceName, int? volume,
            string broadcastCode)
        {
            StereoEnabled = stereoEnabled;
            EncryptionEnabled = encryptionEnabled;
            SoundDelay = soundDelay;
            DeviceName = deviceName;
            Volume = volume;
            BroadcastCode = broadcastCode;
        }
    }
}
