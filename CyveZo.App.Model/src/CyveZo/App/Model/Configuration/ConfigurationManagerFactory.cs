/*
 * Builds a ConfigurationManager for a manager registry. It declares IPersistenceManager as its
 * only dependency and asks for eager initialization. On creation it awaits the persistence manager
 * from Singleton and passes it, together with the stored defaults, to the manager's constructor.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Common;
using Persistence;

namespace Model.Configuration
{
    public class ConfigurationManagerFactory : IManagerFactory, ICreator<object>
    {
        private readonly ConfigurationData _defaultConfigurationData;

        /// <summary>
        /// Builds defaults with an interval of 24*60 = 1440 minutes, both speed factors at 1.0, and
        /// NPS and the test view off. Every other member stays null or false.
        /// </summary>
        [System.Obsolete("Please use ConfigurationManagerFactory(ConfigurationData)", false)]
        public ConfigurationManagerFactory(string endpointDiscoveryServiceUrl, string cloudEnvironment, Dictionary<string, string> subscriptionKeys) : 
            this(new ConfigurationData
                {
                    EndpointDiscoveryServiceUrl = endpointDiscoveryServiceUrl,
                    GnOsCloudEnvironment = cloudEnvironment,
                    SubscriptionKeys = subscriptionKeys,
                    AdlSendInterval = 24 * 60,
                    NudgingSpeedFactor = 1.0,
                    NPSSpeedFactor = 1.0,
                    NPSEnabled = false,
                    IsTestViewEnabled = false
                })
        {
        }

        public ConfigurationManagerFactory(ConfigurationData defaultConfigurationData)
        {
            _defaultConfigurationData = defaultConfigurationData;
        }

        #region Implementation of ICreator<in object>

        /// <summary>
        /// Explicit interface implementation, so it can only be called through
        /// ICreator&lt;object&gt;.
        /// </summary>
        async Task<object> ICreator<object>.CreateInstance()
        {
            return new ConfigurationManager(
                await Singleton.Get<IPersistenceManager>(), _defaultConfigurationData);
        }

        #endregion

        #region Implementation of IManagerFactory

        /// <summary>
        /// Returns a new list on each access.
        /// </summary>
        public List<Type> Dependencies => new List<Type>
        {
            typeof(IPersistenceManager)
        };

        public ManagerInitializationMode InitializationMode => ManagerInitializationMode.Eager;

        #endregion
    }
}
