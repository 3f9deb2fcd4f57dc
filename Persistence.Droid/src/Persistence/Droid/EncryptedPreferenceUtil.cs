/*
 * Holds one process-wide encrypted preference store, which the static constructor opens once with
 * the application context and every caller shares. Keys are encrypted with AES-256-SIV and values
 * with AES-256-GCM, under a master key fetched or created in the Android Keystore. SIV is
 * deterministic, so the same name can be found again. Getters map directly onto ISharedPreferences
 * calls with fixed defaults. Doubles are kept as longs that hold their bit pattern.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using AndroidX.Security.Crypto;

namespace Persistence.Droid
{
    public static partial class EncryptedPreferenceUtil
    {
        private static readonly ISharedPreferences EncryptedPreferences;

        /// <summary>
        /// If opening the store throws here, the type fails to initialize and every later use of
        /// this class throws TypeInitializationException.
        /// </summary>
        static EncryptedPreferenceUtil()
        {
            EncryptedPreferences = GetEncryptedPreferencesFromContext(Application.Context);
        }

        static ISharedPreferences GetEncryptedPreferencesFromContext(Context mContext)
        {
            var masterKey = MasterKeys.GetOrCreate(MasterKeys.Aes256GcmSpec);

            return EncryptedSharedPreferences.Create(
                GetDefaultSharedPreferencesName(mContext),
                masterKey,
                mContext,
                EncryptedSharedPreferences.PrefKeyEncryptionScheme.Aes256Siv,
                EncryptedSharedPreferences.PrefValueEncryptionScheme.Aes256Gcm);
        }

        /// <summary>
        /// For a package named pkg this gives "pkg_encrypted_preferences", which is separate from
        /// the plain "pkg_preferences" file used by PreferenceUtil.
        /// </summary>
        static string GetDefaultSharedPreferencesName(Context mContext)
        {
            return mContext.PackageName + "_encrypted_preferences";
        }

        public static IDictionary<string, object> GetEncryptedPreferences()
        {
            return EncryptedPreferences.All;
        }

        public static string GetPreferenceAsString(string preferenceName, string defaultValue = "")
        {
            return EncryptedPreferences.GetString(preferenceName, defaultValue);
        }

        public static int GetPreferenceAsInt(string preferenceName, int defaultValue = -1)
        {
            return EncryptedPreferences.GetInt(preferenceName, defaultValue);
        }

        /// <summary>
        /// Reads the long written by the double overload of SavePreference and reinterprets its
        /// bits. The default is converted the same way, so a missing key returns defaultValue
        /// unchanged.
        /// </summary>
        public static double GetPreferenceAsDouble(string preferenceName, double defaultValue = -1)
        {
            var longDefault = BitConverter.DoubleToInt64Bits(defaultValue);
            var longFromPrefs = EncryptedPreferences.GetLong(preferenceName, longDefault);
            return BitConverter.Int64BitsToDouble(longFromPrefs);
        }

        public static bool? GetPreferenceAsBoolNullable(string preferenceName)
        {
            // Checking Contains first separates a missing key, which gives null, from a stored
            // false.
            if (!EncryptedPreferences.Contains(preferenceName))
                return null;

            return EncryptedPreferences.GetBoolean(preferenceName, default);
        }

        public static bool GetPreferenceAsBool(string preferenceName, bool defaultValue = false)
        {
            return EncryptedPreferences.GetBoolean(preferenceName, defaultValue);
        }

        public static void SavePreference(string preferenceName, double preferenceValue)
        {
            SavePreferenceVal(preferenceName, BitConverter.DoubleToInt64Bits(preferenceValue));
        }

        public static void SavePreference(string preferenceName, int preferenceValue)
        {
            SavePreferenceVal(preferenceName, preferenceValue);
        }

        public static void SavePreference(string preferenceName, string preferenceValue)
        {
            SavePreferenceVal(preferenceName, preferenceValue);
        }

        public static void SavePreference(string preferenceName, bool preferenceValue)
        {
            SavePreferenceVal(preferenceName, preferenceValue);
        }

        /// <summary>
        /// Apply updates the in-memory map at once and writes to disk in the background.
        /// </summary>
        public static void RemovePreference(string preferenceName)
        {
            var editor = EncryptedPreferences.Edit();
            editor?.Remove(preferenceName);
            editor?.Apply();
        }
    }
}
