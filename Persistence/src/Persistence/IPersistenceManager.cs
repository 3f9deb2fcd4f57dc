/*
 * Contract for reading, writing and deleting named user settings as typed values, plus change
 * notification and a few test firmware data accessors. Each getter comes in a form with an
 * explicit default and a form without one. What the form without a default returns for a missing
 * setting is left to implementations.
 */
using System;
using System.Collections.Generic;

namespace Persistence
{
    public interface IPersistenceManager
    {
        string MainBundleIdentifier { get; }

        string GetUserSettingAsString(string preferenceName);

        string GetUserSettingAsString(string preferenceName, string defaultValue);

        int GetUserSettingAsInt(string preferenceName);

        int GetUserSettingAsInt(string preferenceName, int defaultValue);

        bool GetUserSettingAsBool(string preferenceName);

        bool GetUserSettingAsBool(string preferenceName, bool defaultValue);

        /// <summary>
        /// Returns bool? so an implementation can report a missing value as null instead of a bool
        /// default.
        /// </summary>
        bool? GetUserSettingAsBoolNullable(string preferenceName);

        TEnum GetUserSettingAsEnum<TEnum>(string preferenceName)
            where TEnum : Enum;

        TEnum GetUserSettingAsEnum<TEnum>(string preferenceName, TEnum defaultValue)
            where TEnum : Enum;

        double GetUserSettingAsDouble(string preferenceName);

        double GetUserSettingAsDouble(string preferenceName, double defaultValue);

        /// <summary>
        /// Each pair holds a setting name and its value boxed as object, since matching settings
        /// may have different types.
        /// </summary>
        KeyValuePair<string, object>[] GetUserSettingsForStringWildCard(string wildCard);

        void SetUserSetting(string preferenceName, string preferenceValue);

        void SetUserSetting(string preferenceName, int preferenceValue);

        void SetUserSetting(string preferenceName, bool preferenceValue);

        void SetUserSetting<TEnum>(string preferenceName, TEnum preferenceValue)
            where TEnum : Enum;

        void SetUserSetting(string preferenceName, double preferenceValue);

        void DeleteUserSetting(string preferenceName);

        void FlushUserSettings();

        void MigrateToEncryptedPreferences();

        event EventHandler<UserSettingsChangedEventArgs> OnUserSettingChanged;

        string GetTestFirmwareUpdateData();

        string GetTestFirmwareRestoreData();

        void SetTestFirmwareData(string key, string value);
    }
}
