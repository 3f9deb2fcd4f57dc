/*
 * Implements IPersistenceManager on top of the static EncryptedPreferenceUtil store, so reads and
 * writes go to one encrypted preference file and not to a file chosen by the context passed in.
 * That context is only used during migration and for the package name. Typed getters forward to
 * the util with its defaults. Enums are stored by member name and doubles as 64-bit patterns. The
 * string, int, bool and enum setters and DeleteUserSetting raise OnUserSettingChanged after the
 * store call returns. MigrateToEncryptedPreferences moves entries from the plain PreferenceUtil
 * file into the encrypted one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;

namespace Persistence.Droid
{
    /// <summary>
    /// Shared Preferences and Settings are Storedd in the /data/data/PackageName/shared_prefs/package_preferences.xml
    /// note that the shared prefences xml file should be declared private for a secure environment setup!!!
    /// <see cref="https://forums.xamarin.com/discussion/36742/are-android-preferences-secure"/>
    /// </summary>
    public class EncryptedPersistenceManager : IPersistenceManager
    {
        /// <summary>
        /// Used to read the plain preference file during migration and to supply
        /// MainBundleIdentifier.
        /// </summary>
        private readonly Context _context;

        public EncryptedPersistenceManager(Context context)
        {
            _context = context;
        }

        public void MigrateToEncryptedPreferences()
        {
            var preferences = PreferenceUtil.GetPreferences(_context);
            // Each entry is written to the encrypted store before it is removed from the plain
            // file. If a write throws, that key and any keys not yet visited stay in the plain
            // file. Each value is passed on as the boxed object read from the plain file.
            foreach (var pref in preferences)
            {
                EncryptedPreferenceUtil.SavePreferenceVal(pref.Key, pref.Value);
                PreferenceUtil.RemovePreference(_context, pref.Key);
            }
        }
        /// <summary>
        /// Matching is a case-sensitive substring test on the key. For example, the wildcard "dev_"
        /// matches both "dev_name" and "last_dev_id". An empty wildcard returns every entry, and so
        /// does a null one, because interpolating null yields an empty string.
        /// </summary>
        public KeyValuePair<string, object>[] GetUserSettingsForStringWildCard(string wildCard)
        {
            return EncryptedPreferenceUtil.GetEncryptedPreferences()
                .Where(x => x.Key.Contains($"{wildCard}"))
                .Select(x => new KeyValuePair<string, object>(x.Key.ToString(), x.Value)).ToArray();
        }

        /// <summary>
        /// Returns an empty string when the key is absent, which is the util's default.
        /// </summary>
        public string GetUserSettingAsString(string preferenceName)
        {
            return EncryptedPreferenceUtil.GetPreferenceAsString(preferenceName);
        }

        public int GetUserSettingAsInt(string preferenceName)
        {
            return EncryptedPreferenceUtil.GetPreferenceAsInt(preferenceName);
        }

        /// <summary>
        /// Returns false when the key is absent, so absence and a stored false look the same. The
        /// nullable variant tells them apart.
        /// </summary>
        public bool GetUserSettingAsBool(string preferenceName)
        {
            return EncryptedPreferenceUtil.GetPreferenceAsBool(preferenceName);
        }

        /// <summary>
        /// Returns null only when the key is missing.
        /// </summary>
        public bool? GetUserSettingAsBoolNullable(string preferenceName)
        {
            return EncryptedPreferenceUtil.GetPreferenceAsBoolNullable(preferenceName);
        }

        public TEnum GetUserSettingAsEnum<TEnum>(string preferenceName) where TEnum : Enum
        {
            return GetUserSettingAsEnum(preferenceName, default(TEnum));
        }

        public TEnum GetUserSettingAsEnum<TEnum>(string preferenceName, TEnum defaultValue) where TEnum : Enum
        {
            var preferenceString = GetUserSettingAsString(preferenceName);

            // A missing key reads as "", which fails to parse, so defaultValue is returned.
            // Numeric text is also accepted, so a stored "2" yields (TEnum)2 even if no member has
            // that value.
            if (!Enum.TryParse(typeof(TEnum), preferenceString, out var enumPref))
            {
                return defaultValue;
            }

            return (TEnum)enumPref;
        }

        /// <summary>
        /// Passes 0.0 and not the util's -1, so a missing key reads as 0.0.
        /// </summary>
        public double GetUserSettingAsDouble(string preferenceName)
        {
            return GetUserSettingAsDouble(preferenceName, default);
        }

        public double GetUserSettingAsDouble(string preferenceName, double defaultValue)
        {
            return EncryptedPreferenceUtil.GetPreferenceAsDouble(preferenceName, defaultValue);
        }

        public void SetUserSetting(string preferenceName, string preferenceValue)
        {
            EncryptedPreferenceUtil.SavePreference(preferenceName, preferenceValue);

            OnUserSettingChanged?.Invoke(this, UserSettingsChangedEventArgs.Changed(preferenceName, preferenceValue));
        }
        public void SetUserSetting(string preferenceName, int preferenceValue)
        {
            EncryptedPreferenceUtil.SavePreference(preferenceName, preferenceValue);

            OnUserSettingChanged?.Invoke(this, UserSettingsChangedEventArgs.Changed(preferenceName, preferenceValue));

        }

        public void SetUserSetting(string preferenceName, bool preferenceValue)
        {
            EncryptedPreferenceUtil.SavePreference(preferenceName, preferenceValue);

            OnUserSettingChanged?.Invoke(this, UserSettingsChangedEventArgs.Changed(preferenceName, preferenceValue));
        }

        public void SetUserSetting<TEnum>(string preferenceName, TEnum preferenceValue) where TEnum : Enum
        {
            // Stores the member name, for example "High", through the string overload, so the
            // change event carries that string.
            SetUserSetting(preferenceName, preferenceValue.ToString());
        }

        /// <summary>
        /// The value is written as its raw 64-bit pattern, which GetUserSettingAsDouble converts
        /// back to the exact same double.
        /// </summary>
        public void SetUserSetting(string preferenceName, double preferenceValue)
        {
            EncryptedPreferenceUtil.SavePreference(preferenceName, preferenceValue);
        }

        public event EventHandler<UserSettingsChangedEventArgs> OnUserSettingChanged;

        public void DeleteUserSetting(string preferenceName)
        {
            EncryptedPreferenceUtil.RemovePreference(preferenceName);

            OnUserSettingChanged?.Invoke(this, UserSettingsChangedEventArgs.Deleted(preferenceName));
        }

        public void FlushUserSettings()
        {
            //NO-OP
        }

        public string GetUserSettingAsString(string preferenceName, string defaultValue)
        {
            return EncryptedPreferenceUtil.GetPreferenceAsString(preferenceName, defaultValue);
        }

        public int GetUserSettingAsInt(string preferenceName, int defaultValue)
        {
            return EncryptedPreferenceUtil.GetPreferenceAsInt(preferenceName, defaultValue);
        }

        public bool GetUserSettingAsBool(string preferenceName, bool defaultValue)
        {
            return EncryptedPreferenceUtil.GetPreferenceAsBool(preferenceName, defaultValue);
        }

        /// <summary>
        /// Both test firmware getters pass a null default, so they return null rather than an empty
        /// string when nothing is stored.
        /// </summary>
        public string GetTestFirmwareUpdateData()
        {
            return EncryptedPreferenceUtil.GetPreferenceAsString("update_firmware", null);
        }

        public string GetTestFirmwareRestoreData()
        {
            return EncryptedPreferenceUtil.GetPreferenceAsString("restore_firmware", null);
        }

        /// <summary>
        /// Writes under whatever key the caller gives, without raising OnUserSettingChanged.
        /// </summary>
        public void SetTestFirmwareData(string key, string value)
        {
            EncryptedPreferenceUtil.SavePreference(key, value);
        }
        public string MainBundleIdentifier => _context.PackageName;
    }
}
