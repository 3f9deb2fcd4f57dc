/*
 * Stores and reads the app's cloud-related settings through extension methods on
 * IPersistenceManager: push and VoIP handles, feature availability flags, device id, app version,
 * UI language, last fitted ids, license and token. Each call builds a string key and passes it to
 * SetUserSetting or one of the GetUserSettingAs readers, and the class itself holds no state
 * beyond constants. Most methods first read the stored regional endpoint and prepend it to a
 * constant name, so each of them makes two persistence calls. SetRegionalEndpointUrl has to run
 * before regional values are written, or they are saved under whatever prefix was stored at that
 * moment. License and token take their prefix from the caller, and the correlation id uses a fixed
 * literal.
 */
using Newtonsoft.Json;
using CyveZo.App.Common;
using CyveZo.App.Model;
using CyveZo.App.Model.Configuration;
using CyveZo.App.Persistence;
using CyveZo.XPlatform.CloudCommonData;
using System;

namespace CyveZo.App.Cloud.Extensions
{
    /// <summary>
    /// Most keys are prefixed with the stored regional endpoint URL, so each region keeps its own
    /// values. Changing the endpoint hides the values saved under the old one.
    /// </summary>
    static class CloudPersistenceExtensions
    {
        /// <summary>
        /// These constants are suffixes joined to a prefix with no separator. For example, prefix
        /// "R1" with RosAvailableSettingsName gives the key "R1CloudManager.RosAvailabledSetting".
        /// Editing any of these strings leaves values saved under the old key unreadable, because
        /// reads no longer build the same key.
        /// </summary>
        private const string LastPNSHandleSettingsName = "CloudManager.LastPNSHandleSetting";
        private const string LastVoIPHandleSettingsName = "CloudManager.LastVOIPPNSHandleSetting";
        private const string LastIsVoIPEnabledSettingsName = "CloudManager.LastIsVOIPNotificationEnabledSetting";
        private const string LastUILanguageSettingsName = "CloudManager.LastUILanguageSetting";
        private const string RegisteredDeviceIdSettingsName = "CloudManager.RegisteredDeviceIdSetting";
        private const string LastFittedIdSettingsName = "CloudManager.LastFittedIdSetting";
        private const string LicensKeySettingsName = "CloudManager.LicenseKey";
        private const string TokenKeySettingsName = "CloudManager.TokenKey";
        private const string RosAvailableSettingsName = "CloudManager.RosAvailabledSetting";
        private const string RfuAvailableSettingsName = "CloudManager.RfuAvailabledSetting";
        private const string TeleAudiologyHCPAvailableSettingsName = "CloudManager.TeleAudiologyHCPAvailabledSetting";
        private const string TeleAudiologyPatientAvailableSettingsName = "CloudManager.TeleAudiologyPatientAvailabledSetting";
        private const string AppVersionSettingsName = "register_app_version";
        private const string AppCorrelationId = "app_correlation_id";
        /// <summary>
        /// This fixed key holds the endpoint itself and is used without a prefix, so it can be read
        /// whichever region is active.
        /// </summary>
        private const string RegionalGnOsEndpoint = "regional_gn_os_endpoint";

        public static void SetRosAvailable(this IPersistenceManager persistenceManager, bool value)
        {
            // The value is written under the current regional prefix. If the endpoint reads back
            // as null or empty, C# string concatenation makes the key the bare constant name.
            persistenceManager.SetUserSetting(GetRegionalEndpointUrl(persistenceManager) + RosAvailableSettingsName, value);
        }

        public static bool? GetRosAvailable(this IPersistenceManager persistenceManager)
        {
            // Unlike GetVoIPEnabled, no default is passed here, and the nullable result from
            // GetUserSettingAsBoolNullable goes back to the caller unchanged.
            return persistenceManager.GetUserSettingAsBoolNullable(GetRegionalEndpointUrl(persistenceManager) + RosAvailableSettingsName);
        }

        public static void SetRfuAvailable(this IPersistenceManager persistenceManager, bool value)
        {
            persistenceManager.SetUserSetting(GetRegionalEndpointUrl(persistenceManager) + RfuAvailableSettingsName, value);
        }

        public static bool? GetRfuAvailable(this IPersistenceManager persistenceManager)
        {
            return persistenceManager.GetUserSettingAsBoolNullable(GetRegionalEndpointUrl(persistenceManager) + RfuAvailableSettingsName);
        }

        public static void SetTeleAudiologyHCPAvailable(this IPersistenceManager persistenceManager, bool value)
        {
            persistenceManager.SetUserSetting(GetRegionalEndpointUrl(persistenceManager) + TeleAudiologyHCPAvailableSettingsName, value);
        }

        public static bool? GetTeleAudiologyHCPAvailable(this IPersistenceManager persistenceManager)
        {
            return persistenceManager.GetUserSettingAsBoolNullable(GetRegionalEndpointUrl(persistenceManager) + TeleAudiologyHCPAvailableSettingsName);
        }

        public static void SetTeleAudiologyPatientAvailable(this IPersistenceManager persistenceManager, bool value)
        {
            persistenceManager.SetUserSetting(GetRegionalEndpointUrl(persistenceManager) + TeleAudiologyPatientAvailableSettingsName, value);
        }

        public static bool? GetTeleAudiologyPatientAvailable(this IPersistenceManager persistenceManager)
        {
            return persistenceManager.GetUserSettingAsBoolNullable(GetRegionalEndpointUrl(persistenceManager) + TeleAudiologyPatientAvailableSettingsName);
        }

        public static void SetMobileDeviceID(this IPersistenceManager persistenceManager, string value)
        {
            // The device id is kept per region. After the endpoint changes, GetMobileDeviceID
            // reads the new region's slot, which holds nothing until this method is called again
            // under that endpoint.
            persistenceManager.SetUserSetting(GetRegionalEndpointUrl(persistenceManager) + RegisteredDeviceIdSettingsName, value);
        }

        public static string GetMobileDeviceID(this IPersistenceManager persistenceManager)
        {
            return persistenceManager.GetUserSettingAsString(GetRegionalEndpointUrl(persistenceManager) + RegisteredDeviceIdSettingsName);
        }
        public static void SetAppVersion(this IPersistenceManager persistenceManager, string value)
        {
            // The version is also regional. Prefix "R1" gives the key "R1register_app_version",
            // because this constant has no "CloudManager." part.
            persistenceManager.SetUserSetting(GetRegionalEndpointUrl(persistenceManager) + AppVersionSettingsName, value);
        }

        public static string getAppVersion(this IPersistenceManager persistenceManager)
        {
            return persistenceManager.GetUserSettingAsString(GetRegionalEndpointUrl(persistenceManager) + AppVersionSettingsName);
        }

        public static string GetCorrelationId(this IPersistenceManager persistenceManager)
        {
            // Unlike the other settings, this key has no regional prefix and is read as given.
            return persistenceManager.GetUserSettingAsString("app.correlation.id");
        }

        /// <summary>
        /// The key is endpoint + HIID + name, so each instrument keeps its own value in each
        /// region.
        /// </summary>
        public static void SetLastFittedId(this IPersistenceManager persistenceManager, string HIID, ulong value)
        {
            // ToString on a ulong gives plain digits, so 42 is stored as "42" and GetLastFittedId
            // parses it back to 42. A null or empty HIID adds nothing, so the key falls back to
            // endpoint plus name.
            persistenceManager.SetUserSetting(GetRegionalEndpointUrl(persistenceManager) + HIID + LastFittedIdSettingsName, value.ToString());
        }

        public static ulong GetLastFittedId(this IPersistenceManager persistenceManager, string HIID)
        {
            // A missing value reads as 0. Stored text that is not a number makes ulong.Parse
            // throw.
            string storedId = persistenceManager.GetUserSettingAsString(GetRegionalEndpointUrl(persistenceManager) + HIID + LastFittedIdSettingsName);
            if (string.IsNullOrEmpty(storedId))
            {
                return 0;
            }
            // Digit text larger than ulong.MaxValue makes ulong.Parse throw an OverflowException
            // rather than wrap around, and a leading minus sign on a nonzero value also throws.
            return ulong.Parse(storedId);
        }

        /// <summary>
        /// The byte form of the key uses BitConverter's dashed hex, such as "0A-1B". It does not
        /// match a key written with a Base64 HIID string.
        /// </summary>
        public static ulong GetLastFittedId(this IPersistenceManager persistenceManager, byte[] HIID)
        {
            // A null array makes BitConverter.ToString throw. An empty array gives an empty
            // string, so the lookup then uses the same key as an empty string HIID.
            return GetLastFittedId(persistenceManager, BitConverter.ToString(HIID));
        }

        public static void SetUILanguage(this IPersistenceManager persistenceManager, string value)
        {
            // The language is stored per region, so switching endpoints brings back whatever
            // language was last saved for that region.
            persistenceManager.SetUserSetting(GetRegionalEndpointUrl(persistenceManager) + LastUILanguageSettingsName, value);
        }

        public static string GetUILanguage(this IPersistenceManager persistenceManager)
        {
            return persistenceManager.GetUserSettingAsString(GetRegionalEndpointUrl(persistenceManager) + LastUILanguageSettingsName);
        }

        public static void SetPNSHandle(this IPersistenceManager persistenceManager, string value)
        {
            // The push handle goes under the regional prefix. Reading it under a different
            // endpoint does not return a handle saved under an earlier one.
            persistenceManager.SetUserSetting(GetRegionalEndpointUrl(persistenceManager) + LastPNSHandleSettingsName, value);
        }

        public static string GetPNSHandle(this IPersistenceManager persistenceManager)
        {
            return persistenceManager.GetUserSettingAsString(GetRegionalEndpointUrl(persistenceManager) + LastPNSHandleSettingsName);
        }

        public static void SetVoIPHandle(this IPersistenceManager persistenceManager, string value)
        {
            // The VoIP handle uses its own constant, separate from the push handle, so both can be
            // stored side by side in the same region.
            persistenceManager.SetUserSetting(GetRegionalEndpointUrl(persistenceManager) + LastVoIPHandleSettingsName, value);
        }

        public static string GetVoIPHandle(this IPersistenceManager persistenceManager)
        {
            return persistenceManager.GetUserSettingAsString(GetRegionalEndpointUrl(persistenceManager) + LastVoIPHandleSettingsName);
        }

        public static void SetVoIPEnabled(this IPersistenceManager persistenceManager, bool value)
        {
            // The bool is stored directly rather than as text, and GetVoIPEnabled reads it back
            // with a default of false.
            persistenceManager.SetUserSetting(GetRegionalEndpointUrl(persistenceManager) + LastIsVoIPEnabledSettingsName, value);
        }

        public static bool GetVoIPEnabled(this IPersistenceManager persistenceManager)
        {
            // Returns false when nothing has been stored yet.
            return persistenceManager.GetUserSettingAsBool(GetRegionalEndpointUrl(persistenceManager) + LastIsVoIPEnabledSettingsName, false);
        }

        /// <summary>
        /// The license and token are keyed by the URL the caller passes in, not by the stored
        /// regional endpoint.
        /// </summary>
        public static void SetLicense(this IPersistenceManager persistenceManager, string url, string value)
        {
            // The url and the constant are concatenated exactly as given. Two url strings that
            // differ in any character, even a trailing slash, give two independent license slots.
            persistenceManager.SetUserSetting(url + LicensKeySettingsName, value);
        }

        public static string GetLicense(this IPersistenceManager persistenceManager, string url)
        {
            return persistenceManager.GetUserSettingAsString(url + LicensKeySettingsName);
        }

        public static void SetToken(this IPersistenceManager persistenceManager, string url, Token value)
        {
            // The Token is saved as Newtonsoft JSON text. A null Token serialises to the text
            // null, which GetToken's DeserializeObject call turns back into null.
            persistenceManager.SetUserSetting(url + TokenKeySettingsName, JsonConvert.SerializeObject(value));
        }

        public static Token GetToken(this IPersistenceManager persistenceManager, string url)
        {
            string storedToken = persistenceManager.GetUserSettingAsString(url + TokenKeySettingsName);
            // If no token has been saved, the method returns null instead of deserialising.
            if (string.IsNullOrEmpty(storedToken))
            {
                return null;
            }
            // This uses default Newtonsoft settings, so JSON members with no matching Token
            // property are ignored. Malformed stored text makes DeserializeObject throw instead of
            // returning null.
            return JsonConvert.DeserializeObject<Token>(storedToken);
        }

        /// <summary>
        /// This value is stored under a fixed key, because every other regional key is built from
        /// it.
        /// </summary>
        public static string GetRegionalEndpointUrl(this IPersistenceManager persistenceManager)
        {
            // Nearly every regional accessor calls this on each use, and the value is not cached.
            // A new endpoint therefore takes effect on the very next read or write.
            return persistenceManager.GetUserSettingAsString(RegionalGnOsEndpoint);
        }

        public static void SetRegionalEndpointUrl(this IPersistenceManager persistenceManager, string url)
        {
            // This changes the prefix for every later regional read and write. Nothing is copied
            // across, so regional values needed under the new endpoint have to be written again
            // after the switch.
            persistenceManager.SetUserSetting(RegionalGnOsEndpoint, url);
        }
    }
}
