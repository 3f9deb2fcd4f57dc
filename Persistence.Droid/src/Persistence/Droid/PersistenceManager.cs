/*
 * Implements IPersistenceManager over the plain, private shared-preferences file reached through
 * PreferenceUtil. It passes the stored context on every call, so each call looks the file up
 * again. Typed getters forward with PreferenceUtil's defaults. Enums are stored by name and
 * doubles as 64-bit patterns. The string, int, bool and enum setters and DeleteUserSetting raise
 * OnUserSettingChanged after the store call returns. Migration to encrypted storage throws here.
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
	public class PersistenceManager :IPersistenceManager
	{
		/// <summary>
		/// Every PreferenceUtil call takes this context to locate the preference file through its
		/// package name.
		/// </summary>
		private readonly Context _context;

        /// <summary>
        /// Throws NotSupportedException on every call. Moving entries into encrypted storage is
        /// done by EncryptedPersistenceManager instead.
        /// </summary>
        public void MigrateToEncryptedPreferences()
        {
           throw new NotSupportedException();
        }

		public PersistenceManager(Context context)
		{
			_context = context;
		}
        public string MainBundleIdentifier => _context.PackageName;

        /// <summary>
        /// A case-sensitive substring match on keys. An empty or null wildcard returns every entry,
        /// since null interpolates to an empty string.
        /// </summary>
        public KeyValuePair<string, object>[] GetUserSettingsForStringWildCard(string wildCard)
        {
            return PreferenceUtil.GetPreferences(_context)
                .Where(x =>x.Key.Contains($"{wildCard}"))
                .Select(x =>new KeyValuePair < string, object >(x.Key.ToString(), x.Value)).ToArray();
        }

        /// <summary>
        /// A missing key reads as "" here, as -1 from the int getter and as false from the bool
        /// getter, through PreferenceUtil's defaults.
        /// </summary>
        public string GetUserSettingAsString(string preferenceName)
        {
            return PreferenceUtil.GetPreferenceAsString(_context, preferenceName);
        }

        public int GetUserSettingAsInt (string preferenceName)
        {
            return PreferenceUtil.GetPreferenceAsInt (_context, preferenceName);
        }

        public bool GetUserSettingAsBool(string preferenceName)
        {
            return PreferenceUtil.GetPreferenceAsBool (_context, preferenceName);
        }
        /// <summary>
        /// Returns null only when the key is absent, so a stored false stays distinguishable.
        /// </summary>
        public bool? GetUserSettingAsBoolNullable(string preferenceName)
        {
            return PreferenceUtil.GetPreferenceAsBoolNullable (_context, preferenceName);
        }
        public TEnum GetUserSettingAsEnum<TEnum>(string preferenceName) where TEnum : Enum
        {
            return GetUserSettingAsEnum(preferenceName, default(TEnum));
        }
        public TEnum GetUserSettingAsEnum<TEnum>(string preferenceName, TEnum defaultValue) where TEnum : Enum
        {
            var preferenceString = GetUserSettingAsString(preferenceName);

            // A missing key yields "", which TryParse rejects, so defaultValue is returned.
            // Numeric text such as "3" parses to (TEnum)3 whether or not it names a member.
            if (!Enum.TryParse(typeof(TEnum), preferenceString, out var enumPref))
            {
                return defaultValue;
            }

            return (TEnum)enumPref;
        }

        /// <summary>
        /// Passes 0.0, so a missing key reads as 0.0 rather than PreferenceUtil's -1.
        /// </summary>
        public double GetUserSettingAsDouble(string preferenceName)
        {
            return GetUserSettingAsDouble(preferenceName, default);
        }

        public double GetUserSettingAsDouble(string preferenceName, double defaultValue)
        {            
            return PreferenceUtil.GetPreferenceAsDouble(_context, preferenceName, defaultValue);
        }

        public void SetUserSetting(string preferenceName, string preferenceValue)
        {
            PreferenceUtil.SavePreference (_context, preferenceName, preferenceValue);

            OnUserSettingChanged?.Invoke(this, UserSettingsChangedEventArgs.Changed (preferenceName, preferenceValue));
        }
        public void SetUserSetting (string preferenceName, int preferenceValue)
        {
            PreferenceUtil.SavePreference (_context, preferenceName, preferenceValue);

			OnUserSettingChanged?.Invoke(this, UserSettingsChangedEventArgs.Changed(preferenceName, preferenceValue));
		
    }

        public void SetUserSetting(string preferenceName, bool preferenceValue)
        {
            PreferenceUtil.SavePreference (_context, preferenceName, preferenceValue);

			OnUserSettingChanged?.Invoke(this, UserSettingsChangedEventArgs.Changed(preferenceName, preferenceValue));
		}

        public void SetUserSetting<TEnum>(string preferenceName, TEnum preferenceValue) where TEnum : Enum
        {
            // Goes through the string overload, so the enum is stored by member name and the event
            // carries that string.
            SetUserSetting(preferenceName, preferenceValue.ToString());
        }
        
        /// <summary>
        /// PreferenceUtil stores the double's bit pattern in a long, which GetUserSettingAsDouble
        /// turns back into the same value.
        /// </summary>
        public void SetUserSetting(string preferenceName, double preferenceValue)
        {
            PreferenceUtil.SavePreference (_context, preferenceName, preferenceValue);
        }

		public event EventHandler<UserSettingsChangedEventArgs> OnUserSettingChanged;

        public void DeleteUserSetting(string preferenceName)
        {
            PreferenceUtil.RemovePreference (_context, preferenceName);

			OnUserSettingChanged?.Invoke(this, UserSettingsChangedEventArgs.Deleted (preferenceName));
		}

        public void FlushUserSettings()
        {
            //NO-OP
        }

        public string GetUserSettingAsString(string preferenceName, string defaultValue)
        {
            return PreferenceUtil.GetPreferenceAsString(_context, preferenceName, defaultValue);
        }

        public int GetUserSettingAsInt(string preferenceName, int defaultValue)
        {
            return PreferenceUtil.GetPreferenceAsInt(_context, preferenceName, defaultValue);
        }

        public bool GetUserSettingAsBool(string preferenceName, bool defaultValue)
        {
            return PreferenceUtil.GetPreferenceAsBool(_context, preferenceName, defaultValue);
        }

        /// <summary>
        /// These pass a null default, so an unset firmware key returns null instead of an empty
        /// string.
        /// </summary>
        public string GetTestFirmwareUpdateData()
        {
            return PreferenceUtil.GetPreferenceAsString(_context, "update_firmware", null);
        }

        public string GetTestFirmwareRestoreData()
        {
            return PreferenceUtil.GetPreferenceAsString(_context, "restore_firmware", null);
        }

        /// <summary>
        /// Writes under any key the caller gives, without raising OnUserSettingChanged.
        /// </summary>
        public void SetTestFirmwareData(string key, string value)
        {
            PreferenceUtil.SavePreference(_context, key, value);
        }
    }
}
