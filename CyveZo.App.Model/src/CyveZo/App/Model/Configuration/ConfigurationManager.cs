/*
 * Keeps the current configuration and raises ConfigurationChanged whenever it is replaced. At
 * construction it reads a JSON string from user settings; if none is stored, it uses the supplied
 * defaults. Every load path ends in the private Load(ConfigurationData, ...) overload. That
 * overload fills unset members from a default configuration, writes the result back when
 * PersistentConfiguration is true, decodes the hex ClientLicense and assigns the result through
 * the Configuration setter. The constructor must set _configuration before anything reads
 * Configuration, because the getter reads _configuration.Value.
 */
using System;
using System.Globalization;
using System.Text;
using Newtonsoft.Json;
using CyveZo.App.Common;
using CyveZo.App.Common.Extensions;
using CyveZo.App.Common.Logging;
using CyveZo.App.Persistence;

namespace CyveZo.App.Model.Configuration
{
    public class ConfigurationManager
    {
        private static readonly ILogger Logger = LogProvider.LogManager.GetLogger<ConfigurationManager>();

        private const string DataSettingsName = "Model.Configuration.ConfigurationManager.Data";

        /// <summary>
        /// Null until a configuration is loaded or the fallback is assigned; while null, the
        /// Configuration getter throws InvalidOperationException.
        /// </summary>
        private ConfigurationData? _configuration;

        private readonly IPersistenceManager _persistenceManager;

        private bool ConfigurationHasData => _configuration.HasValue;

        private bool ConfigurationHasClientLicenseData => ConfigurationHasData && _configuration.Value.ClientLicense != null;

        public event EventHandler ConfigurationChanged;

        private void OnConfigurationChanged()
        {
            ConfigurationChanged.Raise(this);
        }

        public ConfigurationManager(IPersistenceManager persistenceManager, ConfigurationData defaultConfigurationData)
        {
            _persistenceManager = persistenceManager ?? throw new ArgumentNullException(nameof(persistenceManager));
            // If the stored string is null or empty, _configuration stays null here. The fallback
            // below then writes the field directly, so it raises no ConfigurationChanged and
            // persists nothing.
            LoadSavedConfiguration(defaultConfigurationData);

            if (!ConfigurationHasData)
            {
                Logger.Trace("Initialized with FALLBACK configuration");
                _configuration = defaultConfigurationData;
            }

            Logger.Trace("Initialized with configuration {0}", _configuration);
        }

        private void LoadSavedConfiguration(ConfigurationData defaultConfiguration)
        {
            var data = _persistenceManager.GetUserSettingAsString(DataSettingsName);
            if (String.IsNullOrEmpty(data))
            {
                return;
            }

            try
            {
                // A JSON parse failure is caught and logged inside Load(string, ...), which leaves
                // _configuration unset, so the constructor falls back to the defaults.
                Load(data, defaultConfiguration);
                Logger.Trace("Loaded saved configuration - {0}", new LogArgumentDeferred(() => JsonConvert.SerializeObject(_configuration)));
            }
            catch (Exception)
            {
                Configuration = defaultConfiguration;
            }
        }

        /// <summary>
        /// The setter raises ConfigurationChanged on every assignment, even when the value is equal
        /// to the old one.
        /// </summary>
        public ConfigurationData Configuration
        {
            get
            {
                return _configuration.Value;
            }
            set
            {
                _configuration = value;
                OnConfigurationChanged();
            }
        }

        /// <summary>
        /// Uses the current configuration as the defaults, so members missing from data keep their
        /// present values.
        /// </summary>
        public ConfigurationData Load(string data)
        {
            return Load(data, Configuration);
        }

        public ConfigurationData Load(string data, ConfigurationData defaultConfiguration)
        {
            try
            {
                Logger.Trace("Loading configuration from data - {0}", data);
                // Example: {"LogLevel":"Debug"} deserializes to a struct with LogLevel set and the
                // other reference and nullable members null, which the merge then fills from
                // defaultConfiguration.
                return Load(JsonConvert.DeserializeObject<ConfigurationData>(data), defaultConfiguration);
            }
            catch (Exception e)
            {
                Logger.Error(e, "Invalid data, no config change made");
            }

            // Reached when the JSON cannot be deserialized; this returns an all-default struct,
            // and the current configuration is not replaced.
            return default(ConfigurationData);
        }

        private ConfigurationData Load(ConfigurationData cfg, ConfigurationData defaultConfiguration, bool forceClearClientLicense = false)
        {
            // ??= replaces only null, so an explicit false or 0.0 from the data is kept.
            // Non-nullable flags and AuracastDebugModeEnabled are taken from cfg as they are.
            cfg.NudgingSpeedFactor ??= defaultConfiguration.NudgingSpeedFactor;
            cfg.NPSSpeedFactor ??= defaultConfiguration.NPSSpeedFactor;
            cfg.NPSEnabled ??= defaultConfiguration.NPSEnabled;
            cfg.IsTestViewEnabled ??= defaultConfiguration.IsTestViewEnabled;

            cfg.ExternAppUrl ??= defaultConfiguration.ExternAppUrl;
            cfg.EndpointDiscoveryServiceUrl ??= defaultConfiguration.EndpointDiscoveryServiceUrl;
            cfg.SubscriptionKeys ??= defaultConfiguration.SubscriptionKeys;
            cfg.LogToConsole ??= defaultConfiguration.LogToConsole;
            cfg.LogToFile ??= defaultConfiguration.LogToFile;
            cfg.LogLevel ??= defaultConfiguration.LogLevel;
            cfg.GnOsCloudEnvironment ??= defaultConfiguration.GnOsCloudEnvironment;
            cfg.DebugMode ??= defaultConfiguration.DebugMode;
            
            // With forceClearClientLicense set, a null license is not refilled from defaults.
            // ClearClientLicense depends on this, because the defaults it passes still hold the
            // license.
            if (!forceClearClientLicense)
            {
                cfg.ClientLicense ??= defaultConfiguration.ClientLicense;
            }

            // A missing key deserializes to 0, so 0 or a negative value takes the default; for
            // example, with the obsolete factory's defaults 0 becomes 1440.
            if (cfg.AdlSendInterval < 1)
            {
                cfg.AdlSendInterval = defaultConfiguration.AdlSendInterval;
            }

            // This runs before the license is decoded, so the stored JSON keeps the hex form, and
            // a later reload decodes it again correctly.
            if (cfg.PersistentConfiguration)
            {
                _persistenceManager.SetUserSetting(DataSettingsName, JsonConvert.SerializeObject(cfg));
            }

            if (cfg.ClientLicense != null)
            {
                cfg.ClientLicense = ConvertFromSafeToTransferHexString(cfg.ClientLicense);
                Logger.Trace("ClientLicense converted");
            }

            Configuration = cfg;

            return cfg;
        }

        public void ClearClientLicense()
        {
            if (!ConfigurationHasClientLicenseData)
            {
                return;
            }

            // The JSON round trip gives the copy new instances of reference members such as
            // SubscriptionKeys.
            var nonReadonlyConfiguration = CreateMutableCopy(_configuration.Value);
            nonReadonlyConfiguration.ClientLicense = null;

            // Running the merge again persists the cleared license when PersistentConfiguration is
            // true, and it raises ConfigurationChanged.
            Load(nonReadonlyConfiguration, Configuration, true);
        }

        private ConfigurationData CreateMutableCopy(ConfigurationData configurationData)
        {
            return JsonConvert.DeserializeObject<ConfigurationData>(JsonConvert.SerializeObject(configurationData));
        }

        private string ConvertFromSafeToTransferHexString(string text)
        {
            // Each hex pair becomes one byte, and the bytes are decoded with Encoding.Default,
            // which depends on the platform. For example, "4142" becomes 0x41 0x42, which decodes
            // to "AB".
            var unsafeString = Encoding.Default.GetString(ConvertHexStringToByteArray(text));
            return unsafeString;
        }

        private static byte[] ConvertHexStringToByteArray(string hexString)
        {
            // An odd length throws ArgumentException; a non-hex pair makes byte.Parse throw
            // FormatException. Parsing ignores letter case, so "0aFF" gives {0x0A, 0xFF}.
            if (hexString.Length % 2 != 0)
            {
                throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, "The binary key cannot have an odd number of digits: {0}", hexString));
            }

            byte[] data = new byte[hexString.Length / 2];
            for (int index = 0; index < data.Length; index++)
            {
                string byteValue = hexString.Substring(index * 2, 2);
                data[index] = byte.Parse(byteValue, NumberStyles.HexNumber, CultureInfo.InvariantCulture);
            }

            return data;
        }
    }
}
