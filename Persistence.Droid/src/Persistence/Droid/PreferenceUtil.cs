/*
 * Static helpers over the app's plain shared-preferences file, opened in private mode under the
 * package name plus "_preferences". Each helper fetches the file through GetSharedPreferences on
 * every call rather than holding it, so callers only need to pass a context. Getters return fixed
 * defaults for missing keys. Doubles are stored as longs carrying their bit pattern, so no
 * precision is lost.
 */
using System;
using System.Collections.Generic;
using Android.Content;

namespace Persistence.Droid
{
	public static partial class PreferenceUtil
	{
		/// <summary>
		/// For a package named pkg this gives "pkg_preferences".
		/// </summary>
		static string GetDefaultSharedPreferencesName (Context mContext)
		{
			return mContext.PackageName + "_preferences";
		}

		static ISharedPreferences GetPreferencesFromContext(Context mContext)
		{
			return mContext.GetSharedPreferences(GetDefaultSharedPreferencesName(mContext), FileCreationMode.Private);
		}

        public static IDictionary<string, object> GetPreferences(Context mContext)
        {
            return GetPreferencesFromContext(mContext).All;
        }
		
		public static string GetPreferenceAsString(Context mContext, string preferenceName, string defaultValue = "")
		{
            return GetPreferencesFromContext(mContext).GetString(preferenceName, defaultValue);
		}

		public static int GetPreferenceAsInt (Context mContext, string preferenceName, int defaultValue = -1)
		{
            return GetPreferencesFromContext(mContext).GetInt(preferenceName, defaultValue);
        }

        /// <summary>
        /// The default is turned into bits as well, so a missing key returns defaultValue
        /// unchanged. A stored 2.5 comes back as exactly 2.5.
        /// </summary>
        public static double GetPreferenceAsDouble(Context mContext, string preferenceName, double defaultValue = -1)
		{
            var longDefault = BitConverter.DoubleToInt64Bits(defaultValue);
            var longFromPrefs = GetPreferencesFromContext(mContext).GetLong(preferenceName, longDefault);
            return BitConverter.Int64BitsToDouble(longFromPrefs);
        }

		public static bool? GetPreferenceAsBoolNullable(Context mContext, string preferenceName)
		{
			var sharedPreferences = GetPreferencesFromContext(mContext);
			// Contains is checked first, so an absent key gives null and a stored false gives
			// false.
			if (!sharedPreferences.Contains(preferenceName))
				return null;

			return sharedPreferences.GetBoolean(preferenceName, default);
		}

		public static bool GetPreferenceAsBool(Context mContext, string preferenceName, bool defaultValue = false)
		{
            return GetPreferencesFromContext(mContext).GetBoolean(preferenceName, defaultValue);
        }

		public static void SavePreference(Context mContext, string preferenceName, double preferenceValue)
		{
            // The long holding the bit pattern is what GetPreferenceAsDouble reads back with
            // GetLong.
            SavePreferenceVal(mContext, preferenceName, BitConverter.DoubleToInt64Bits(preferenceValue));
        }

		public static void SavePreference(Context mContext, string preferenceName, int preferenceValue)
		{
            SavePreferenceVal(mContext, preferenceName, preferenceValue);
        }

        public static void SavePreference(Context mContext, string preferenceName, string preferenceValue)
		{
            SavePreferenceVal<string>(mContext, preferenceName, preferenceValue);
        }

        public static void SavePreference(Context mContext, string preferenceName, bool preferenceValue)
		{
            SavePreferenceVal(mContext, preferenceName, preferenceValue);
        }

		public static void RemovePreference (Context mContext, string preferenceName)
		{
			// Apply commits the removal to memory at once and writes the file asynchronously. The
			// result of Edit is null-checked before use.
			var editor = GetPreferencesFromContext (mContext).Edit ();
			editor?.Remove (preferenceName);
			editor?.Apply ();
		}
	}
}
