// Stand-in for Mono.Android (not served): Android.Provider.Settings, the phone's settings.
using System.Collections.Generic;
using Android.Content;

namespace Android.Provider
{
    public sealed class Settings
    {
        public const string ActionApplicationDetailsSettings = "android.settings.APPLICATION_DETAILS_SETTINGS";
        public const string ActionBluetoothSettings = "android.settings.BLUETOOTH_SETTINGS";
        public const string ActionLocationSourceSettings = "android.settings.LOCATION_SOURCE_SETTINGS";

        /// <summary>
        /// The system settings, at Android's defaults; a name the host does not have throws, as
        /// on Android.
        /// </summary>
        public sealed class System
        {
            private static readonly Dictionary<string, int> Values = new Dictionary<string, int>
            {
                ["dtmf_tone"] = 1,
                ["sound_effects_enabled"] = 1,
                ["lockscreen_sounds_enabled"] = 1,
            };

            public static int GetInt(ContentResolver cr, string name) =>
                Values.TryGetValue(name, out var value) ? value : throw new SettingNotFoundException(name);
        }

        public class SettingNotFoundException : Util.AndroidException
        {
            public SettingNotFoundException(string msg) : base(msg)
            {
            }
        }
    }
}
