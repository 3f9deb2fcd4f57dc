/*
 * Reads and writes the cloud manager's settings through IPersistenceManager user settings. Every
 * key starts with the cloud URL, taken either from ConfigurationData.CloudUrl or from a url
 * argument, so each cloud endpoint keeps its own values. Most settings are one key per value. The
 * last-fitted id also puts an instrument id into the key. The device-bound license key ends with
 * the UUIDs of the paired instruments. Tokens are stored as JSON text. A getter finds a value only
 * if the matching setter was called with the same URL and the same extra key parts.
 */
namespace Cloud.Extensions
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using Model;
    using Model.Configuration;

    using Newtonsoft.Json;

    using Persistence;

    using CyveZo.XPlatform.CloudCommonData;
    using CyveZo.XPlatform.Helpers;

    internal static class CloudPersistenceExtensions
    {
        /// <summary>
        /// Setting name suffixes that are appended to the cloud URL. Changing any of these strings
        /// makes values already stored under the old key unreachable.
        /// </summary>
        private const string LastPNSHandleSettingsName = "CloudManager.LastPNSHandleSetting";
        private const string LastVoIPHandleSettingsName = "CloudManager.LastVOIPPNSHandleSetting";
        private const string LastIsVoIPEnabledSettingsName = "CloudManager.LastIsVOIPNotificationEnabledSetting";
        private const string LastUILanguageSettingsName = "CloudManager.LastUILanguageSetting";
        private const string RegisteredDeviceIdSettingsName = "CloudManager.RegisteredDeviceIdSetting";
        private const string LastFittedIdSettingsName = "CloudManager.LastFittedIdSetting";
        private const string LicensKeySettingsName = "CloudManager.LicenseKey";
        private const string TokenKeySettingsName = "CloudManager.TokenKey";
        /// <summary>
        /// The spelling "Availabled" is part of the stored key and must be kept as it is to read
        /// existing values.
        /// </summary>
        private const string RosAvailableSettingsName = "CloudManager.RosAvailabledSetting";
        private const string RfuAvailableSettingsName = "CloudManager.RfuAvailabledSetting";
        private const string TeleAudiologyHCPAvailableSettingsName = "CloudManager.TeleAudiologyHCPAvailabledSetting";
        private const string TeleAudiologyPatientAvailableSettingsName = "CloudManager.TeleAudiologyPatientAvailabledSetting";
        /// <summary>
        /// This key does not use the CloudManager. prefix, but it is still joined to the cloud URL.
        /// </summary>
        private const string AppVersionSettingsName = "register_app_version";

        public static void SetRosAvailable(this IPersistenceManager persistenceManager, ConfigurationData configuration, bool value)
        {
            persistenceManager.SetUserSetting(configuration.CloudUrl + RosAvailableSettingsName, value);
        }

        public static bool? GetRosAvailable(this IPersistenceManager persistenceManager, ConfigurationData configuration)
        {
            // The nullable result leaves room for a setting that was never written.
            // GetVoIPEnabled, in contrast, returns a plain bool.
            return persistenceManager.GetUserSettingAsBoolNullable(configuration.CloudUrl + RosAvailableSettingsName);
        }

        public static void SetRfuAvailable(this IPersistenceManager persistenceManager, ConfigurationData configuration, bool value)
        {
            persistenceManager.SetUserSetting(configuration.CloudUrl + RfuAvailableSettingsName, value);
        }

        public static bool? GetRfuAvailable(this IPersistenceManager persistenceManager, ConfigurationData configuration)
        {
            return persistenceManager.GetUserSettingAsBoolNullable(configuration.CloudUrl + RfuAvailableSettingsName);
        }

        public static void SetTeleAudiologyHCPAvailable(this IPersistenceManager persistenceManager, ConfigurationData configuration, bool value)
        {
            persistenceManager.SetUserSetting(configuration.CloudUrl + TeleAudiologyHCPAvailableSettingsName, value);
        }

        public static bool? GetTeleAudiologyHCPAvailable(this IPersistenceManager persistenceManager, ConfigurationData configuration)
        {
            return persistenceManager.GetUserSettingAsBoolNullable(configuration.CloudUrl + TeleAudiologyHCPAvailableSettingsName);
        }

        public static void SetTeleAudiologyPatientAvailable(this IPersistenceManager persistenceManager, ConfigurationData configuration, bool value)
        {
            persistenceManager.SetUserSetting(configuration.CloudUrl + TeleAudiologyPatientAvailableSettingsName, value);
        }

        public static bool? GetTeleAudiologyPatientAvailable(this IPersistenceManager persistenceManager, ConfigurationData configuration)
        {
            return persistenceManager.GetUserSettingAsBoolNullable(configuration.CloudUrl + TeleAudiologyPatientAvailableSettingsName);
        }

        public static void SetMobileDeviceID(this IPersistenceManager persistenceManager, ConfigurationData configuration, string value)
        {
            persistenceManager.SetUserSetting(configuration.CloudUrl + RegisteredDeviceIdSettingsName, value);
        }

        public static string GetMobileDeviceID(this IPersistenceManager persistenceManager, ConfigurationData configuration)
        {
            return persistenceManager.GetUserSettingAsString(configuration.CloudUrl + RegisteredDeviceIdSettingsName);
        }

        public static void SetAppVersion(this IPersistenceManager persistenceManager, ConfigurationData configuration, string value)
        {
            persistenceManager.SetUserSetting(configuration.CloudUrl + AppVersionSettingsName, value);
        }

        public static string getAppVersion(this IPersistenceManager persistenceManager, ConfigurationData configuration)
        {
            return persistenceManager.GetUserSettingAsString(configuration.CloudUrl + AppVersionSettingsName);
        }

        public static void SetLastFittedId(this IPersistenceManager persistenceManager, ConfigurationData configuration, string HIID, ulong value)
        {
            // The key is URL + HIID + setting name, so each instrument has its own last-fitted id.
            // The ulong is stored as decimal text.
            persistenceManager.SetUserSetting(configuration.CloudUrl + HIID + LastFittedIdSettingsName, value.ToString());
        }

        public static ulong GetLastFittedId(this IPersistenceManager persistenceManager, ConfigurationData configuration, string HIID)
        {
            // The HIID here must be the same string the setter was given, or the lookup reads a
            // different key.
            var value = persistenceManager.GetUserSettingAsString(configuration.CloudUrl + HIID + LastFittedIdSettingsName);

            // A missing or empty value reads as 0.
            if (string.IsNullOrEmpty(value))
            {
                return 0;
            }

            // ulong.Parse throws on text that is not a plain unsigned decimal number.
            return ulong.Parse(value);
        }

        public static ulong GetLastFittedId(this IPersistenceManager persistenceManager, ConfigurationData configuration, byte[] HIID)
        {
            // BitConverter.ToString writes the bytes as uppercase hex pairs joined by hyphens, so
            // { 0x0A, 0xFF } becomes "0A-FF". A value set with a string HIID is found here only if
            // it was set using that same hyphenated form.
            return persistenceManager.GetLastFittedId(configuration, BitConverter.ToString(HIID));
        }

        public static void SetUILanguage(this IPersistenceManager persistenceManager, ConfigurationData configuration, string value)
        {
            persistenceManager.SetUserSetting(configuration.CloudUrl + LastUILanguageSettingsName, value);
        }

        public static string GetUILanguage(this IPersistenceManager persistenceManager, ConfigurationData configuration)
        {
            return persistenceManager.GetUserSettingAsString(configuration.CloudUrl + LastUILanguageSettingsName);
        }

        public static void SetPNSHandle(this IPersistenceManager persistenceManager, ConfigurationData configuration, string value)
        {
            persistenceManager.SetUserSetting(configuration.CloudUrl + LastPNSHandleSettingsName, value);
        }

        public static string GetPNSHandle(this IPersistenceManager persistenceManager, ConfigurationData configuration)
        {
            return persistenceManager.GetUserSettingAsString(configuration.CloudUrl + LastPNSHandleSettingsName);
        }

        public static void SetVoIPHandle(this IPersistenceManager persistenceManager, ConfigurationData configuration, string value)
        {
            persistenceManager.SetUserSetting(configuration.CloudUrl + LastVoIPHandleSettingsName, value);
        }

        public static string GetVoIPHandle(this IPersistenceManager persistenceManager, ConfigurationData configuration)
        {
            return persistenceManager.GetUserSettingAsString(configuration.CloudUrl + LastVoIPHandleSettingsName);
        }

        public static void SetVoIPEnabled(this IPersistenceManager persistenceManager, ConfigurationData configuration, bool value)
        {
            persistenceManager.SetUserSetting(configuration.CloudUrl + LastIsVoIPEnabledSettingsName, value);
        }

        public static bool GetVoIPEnabled(this IPersistenceManager persistenceManager, ConfigurationData configuration)
        {
            // Unlike the Ros/Rfu getters, this returns a plain bool, with false passed to
            // GetUserSettingAsBool as its fallback argument.
            return persistenceManager.GetUserSettingAsBool(configuration.CloudUrl + LastIsVoIPEnabledSettingsName, false);
        }

        public static void SetLicense(this IPersistenceManager persistenceManager, ConfigurationData configuration, IHearingModel model, string value)
        {
            // The key depends on the hearing system's paired instruments at the moment of the
            // call. A different pairing reads and writes a different license entry.
            persistenceManager.SetUserSetting(GetLicensKeySettingsName(configuration, model.CurrentHearingSystem), value);
        }

        public static string GetLicense(this IPersistenceManager persistenceManager, ConfigurationData configuration, IHearingModel model)
        {
            return persistenceManager.GetUserSettingAsString(GetLicensKeySettingsName(configuration, model.CurrentHearingSystem));
        }

        /// <summary>
        /// Sets a license key for the device in persistence.
        /// </summary>
        /// <param name="persistenceManager">The Persistence Manager.</param>
        /// <param name="url">The cloudUrl to be used in settings key.</param>
        /// <param name="value">The key.</param>
        public static void SetLicense(this IPersistenceManager persistenceManager, string url, string value)
        {
            // The key is URL + "CloudManager.LicenseKey" with no suffix. It is therefore separate
            // from the per-system keys built by GetLicensKeySettingsName, which add "." and the
            // instrument UUIDs.
            persistenceManager.SetUserSetting(url + LicensKeySettingsName, value);
        }

        /// <summary>
        /// Gets a licenseKey for the device from persistence.
        /// </summary>
        /// <param name="persistenceManager">The persistence manager.</param>
        /// <param name="url">The cloudUrl to be used in settings key.</param>
        /// <returns>The LicenseKey.</returns>
        public static string GetLicense(this IPersistenceManager persistenceManager, string url)
        {
            return persistenceManager.GetUserSettingAsString(url + LicensKeySettingsName);
        }

        public static void SetToken(this IPersistenceManager persistenceManager, string url, Token value)
        {
            // The Token is stored as JSON text, and GetToken deserializes it back.
            persistenceManager.SetUserSetting(url + TokenKeySettingsName, JsonConvert.SerializeObject(value));
        }

        public static Token GetToken(this IPersistenceManager persistenceManager, string url)
        {
            var valueAsJson = persistenceManager.GetUserSettingAsString(url + TokenKeySettingsName);

            // A missing or empty entry returns null instead of being passed to the JSON
            // deserializer.
            if (string.IsNullOrEmpty(valueAsJson))
            {
                return null;
            }

            return JsonConvert.DeserializeObject<Token>(valueAsJson);
        }

        /// <summary>
        /// Gets LicensKeySettingsName with url
        /// </summary>
        /// <param name="configuration">The configuration</param>
        /// <param name="system"> The hearing system</param>
        private static string GetLicensKeySettingsName(ConfigurationData configuration, IHearingSystem system)
        {
            // The UUIDs are ordered by Side so that the key does not depend on the order
            // GetPairedHearingInstruments lists them.
            IEnumerable<string> licenseKeyBySide = system
                                               .GetPairedHearingInstruments()
                                               .OrderBy(hi => hi.Side)
                                               .Select(hi => hi.UUID);

            // For example, UUIDs "A" and "B" give CloudUrl + "CloudManager.LicenseKey.A:B". With
            // no paired instruments, the key ends with the ".".
            return configuration.CloudUrl + LicensKeySettingsName + "." + string.Join(":", licenseKeyBySide);
        }
    }
}
