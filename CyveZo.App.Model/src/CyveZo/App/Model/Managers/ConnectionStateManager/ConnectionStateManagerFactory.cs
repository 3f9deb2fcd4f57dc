/*
 * Builds a ConnectionStateManager from five dependencies fetched from Singleton, awaiting each in
 * turn. Dependencies names the same five interfaces, and the manager is created on first request.
 * The constructor only subscribes to events; Initialize is not invoked here.
 */
using CyveZo.App.BLE;
using CyveZo.App.Common;
using CyveZo.App.Persistence;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace CyveZo.App.Model.Managers.ConnectionStateManager
{
    public class ConnectionStateManagerFactory : IManagerFactory
    {
        public async Task<object> CreateInstance()
        {
            var connectionManager = await Singleton.Get<IConnectionManager>();
            var appStateManager = await Singleton.Get<IAppStateManager>();
            var bleManager = await Singleton.Get<IBLEManager>();
            var persistenceManager = await Singleton.Get<IPersistenceManager>();
            var configurationManger = await Singleton.Get<IConnectionManagerConfiguration>();

            return new ConnectionStateManager(connectionManager, appStateManager,
                bleManager, persistenceManager, configurationManger);
        }

        /// <summary>
        /// A new list is built on each read, so changing one returned list does not affect later
        /// reads.
        /// </summary>
        public List<Type> Dependencies => new List<Type>
        {
            typeof(IConnectionManager), typeof(IAppStateManager), typeof(IBLEManager), typeof(IPersistenceManager), typeof(IConnectionManagerConfiguration)
        };

        public ManagerInitializationMode InitializationMode => ManagerInitializationMode.CreateOnFirstGet;
    }
}
