/*
 * Builds a ConnectionStateManager from five singletons, fetched one after another and awaited.
 * Dependencies names the same five interfaces. CreateInstance does not call Initialize on the
 * instance it returns.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using BLE;
using Common;
using Persistence;

namespace Model.Managers
{
    public class ConnectionStateManagerFactory : IManagerFactory
    {
        public async Task<object> CreateInstance()
        {
            var connectionManager = await Singleton.Get<IConnectionManager>();
            var appStateManager = await Singleton.Get<IAppStateManager>();
            var bleManager = await Singleton.Get<IBLEManager>();
            var persistenceManager = await Singleton.Get<IPersistenceManager>();
            var configurationManager = await Singleton.Get<IConnectionManagerConfiguration>();

            return new ConnectionStateManager(
                connectionManager,
                appStateManager,
                bleManager,
                persistenceManager,
                configurationManager);
        }

        /// <summary>
        /// Keep this list matched with the Singleton.Get calls in CreateInstance, since both name
        /// the types the manager is built from.
        /// </summary>
        public List<System.Type> Dependencies =>
            new List<System.Type> {
                typeof(IConnectionManager),
                typeof(IAppStateManager),
                typeof(IBLEManager),
                typeof(IPersistenceManager),
                typeof(IConnectionManagerConfiguration),
            };

        public ManagerInitializationMode InitializationMode => ManagerInitializationMode.OnDependency;
    }
}
