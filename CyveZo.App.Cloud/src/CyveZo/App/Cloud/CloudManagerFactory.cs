/*
 * Builds the cloud manager for the manager setup step. It resolves each dependency from the
 * singleton registry, then constructs and initializes the manager.
 */
using CyveZo.App.Common;
using CyveZo.App.Common.ErrorHandling;
using CyveZo.App.Model;
using CyveZo.App.Model.Configuration;
using CyveZo.App.Model.Managers;
using CyveZo.App.Persistence;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace CyveZo.App.Cloud
{
    public class CloudManagerFactory : IManagerFactory
    {
        /// <summary>
        /// Resolves the seven dependencies one after another and passes them to a new CloudManager
        /// together with a DefaultCloudAgentCreator. It returns whatever Initialize returns, as the
        /// object result.
        /// </summary>
        public async Task<object> CreateInstance()
        {
            IPersistenceManager persistenceManager = await Singleton.Get<IPersistenceManager>();
            INetworkMonitor networkMonitor = await Singleton.Get<INetworkMonitor>();
            IFileSystemAdapter fileSystemAdapter = await Singleton.Get<IFileSystemAdapter>();
            IHearingModel hearingModel = await Singleton.Get<IHearingModel>();
            LogManager logManager = await Singleton.Get<LogManager>();
            ConfigurationManager configurationManager = await Singleton.Get<ConfigurationManager>();
            IDeviceLocaleManager deviceLocaleManager = await Singleton.Get<IDeviceLocaleManager>();
            var cm = new CloudManager(new DefaultCloudAgentCreator(), persistenceManager, networkMonitor, fileSystemAdapter, hearingModel, logManager, configurationManager, deviceLocaleManager);

            return cm.Initialize();
        }

        /// <summary>
        /// Lists the same seven types that CreateInstance resolves, so the registry can provide
        /// them first. A new list is built on each read.
        /// </summary>
        public List<Type> Dependencies
        {
            get
            {
                return new List<Type>() { typeof(IPersistenceManager), typeof(INetworkMonitor), typeof(IFileSystemAdapter), typeof(IHearingModel), typeof(LogManager), typeof(ConfigurationManager), typeof(IDeviceLocaleManager) };
            }
        }

        public ManagerInitializationMode InitializationMode { get { return ManagerInitializationMode.Sync; } }
    }
}
