/*
 * Holds the app's current configuration. The constructor waits for the persistence manager
 * singleton and tries to restore a configuration saved as JSON under one user-setting key; if that
 * fails, it uses a fallback built from the given cloud URL and subscription key. Load merges
 * incoming JSON over the current values and installs the result through the Configuration setter,
 * which raises ConfigurationChanged. It then writes the result back to the same key when the new
 * data asks to be persistent.
 */
using Model;
using Common.Extensions;
using System;

namespace Model.Configuration
{
    public class ConfigurationManager
    {
        static readonly Common.Logging.ILogger logger = Common.Logging.LogProvider.LogManager.GetLogger<ConfigurationManager>();

        /// <summary>
        /// User-setting key read at construction and written by Load, so a persisted configuration
        /// is restored on the next start.
        /// </summary>
        private const string DataSettingsName = "Model.Configuration.ConfigurationManager.Data";

        public event EventHandler ConfigurationChanged;

        void OnConfigurationChanged()
        {
            ConfigurationChanged.Raise(this);
        }

        /// <summary>
        /// Only used by the constructor, when no saved configuration could be restored.
        /// </summary>
        private readonly ConfigurationData FallBackConfiguration;
        private ConfigurationData? configuration;
        private readonly Persistence.IPersistenceManager persistenceMgr;

        public ConfigurationManager(string cloudUrl, string subscriptionKey)
        {
            FallBackConfiguration = new ConfigurationData
            {
                CloudUrl = cloudUrl,
                SubscriptionKey = subscriptionKey,
                AdlSendInterval = 1440,
                NudgingSpeedFactor = (double)1.0,
                IsTestViewEnabled = false
            };
            var mgrTask = Common.Singleton.Get<Persistence.IPersistenceManager>();
            // Blocks the constructor until the singleton task completes, because the saved
            // configuration can't be read without the manager.
            mgrTask.Wait();
            persistenceMgr = mgrTask.Result;

            LoadSavedConfiguration(persistenceMgr);

            if (!configuration.HasValue)
            {
                logger.Trace("Initialized with FALLBACK configuration");
                configuration = FallBackConfiguration;
            }

            logger.Trace("Initialized with configuration {0}", configuration);
        }

        void LoadSavedConfiguration(Persistence.IPersistenceManager mgr)
        {
            var userData = mgr.GetUserSettingAsString(DataSettingsName);
            // An empty setting, or JSON that fails to deserialize, leaves configuration without a
            // value, so the constructor falls back.
            if (!string.IsNullOrEmpty(userData))
            {
                try
                {
                    configuration = Newtonsoft.Json.JsonConvert.DeserializeObject<ConfigurationData>(userData);
                    logger.Trace("Loaded saved configuration - {0}", new Common.Logging.LogArgumentDeferred(() => Newtonsoft.Json.JsonConvert.SerializeObject(configuration)));

                }
                catch (Exception)
                { }
            }
        }

        public ConfigurationData Configuration
        {
            // The constructor always assigns a value before returning, so Value doesn't throw once
            // the object exists.
            get { return configuration.Value; }
            set
            {
                configuration = value;

                OnConfigurationChanged();
            }
        }

        public ConfigurationData Load(string data)
        {
            ConfigurationData config;
            try
            {
                logger.Trace("Loading configuration from data - {0}", data);
                config = Newtonsoft.Json.JsonConvert.DeserializeObject<ConfigurationData>(data);
                // Each field absent from the data is taken from the current configuration; for
                // example, data holding only a CloudUrl keeps the current NudgingSpeedFactor,
                // which is 1.0 under the fallback.
                if (!config.NudgingSpeedFactor.HasValue)
                    config.NudgingSpeedFactor = Configuration.NudgingSpeedFactor;

                if (!config.IsTestViewEnabled.HasValue)
                    config.IsTestViewEnabled = Configuration.IsTestViewEnabled;

                if (config.ExternAppUrl == null)
                    config.ExternAppUrl = Configuration.ExternAppUrl;

                if (config.CloudUrl == null)
                    config.CloudUrl = Configuration.CloudUrl;

                if (config.SubscriptionKey == null)
                    config.SubscriptionKey = Configuration.SubscriptionKey;

                if (!config.LogToConsole.HasValue)
                    config.LogToConsole = Configuration.LogToConsole;

                if (!config.LogToFile.HasValue)
                    config.LogToFile = Configuration.LogToFile;

                if (config.LogLevel == null)
                    config.LogLevel = Configuration.LogLevel;

                if (config.CloudEnvironment == null)
                    config.CloudEnvironment = Configuration.CloudEnvironment;

                if (!config.DebugMode.HasValue)
                    config.DebugMode = Configuration.DebugMode;

                // The interval is back-filled when it is 0 or below; for example, 0 becomes the
                // current 1440 under the fallback.
                if (config.AdlSendInterval <= 0)
                    config.AdlSendInterval = Configuration.AdlSendInterval;

                // Going through the setter raises ConfigurationChanged before the data is
                // persisted.
                this.Configuration = config;

                if (config.PersistentConfiguration)
                {
                    persistenceMgr.SetUserSetting(DataSettingsName, Newtonsoft.Json.JsonConvert.SerializeObject(config));
                }

                return config;
            }
            catch(Exception e)
            {
                // When deserializing or back-filling throws, the configuration is left as it was
                // and default(ConfigurationData), with every field at its default, is returned.
                logger.Error(e, "Invalid data, no config change made");
            }
            return default(ConfigurationData);
        }
    }
}
