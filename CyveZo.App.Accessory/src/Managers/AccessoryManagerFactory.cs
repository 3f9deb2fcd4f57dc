/*
 * Builds an AccessoryManager by awaiting the persistence manager singleton and passing it to the
 * constructor.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Common;
using Persistence;

namespace CyveZo.App.Accessory.Managers
{
    /// <summary>
    /// Creates the AccessoryManager once its persistence manager is available.
    /// </summary>
    public class AccessoryManagerFactory : IManagerFactory
    {
        public async Task<object> CreateInstance()
        {
            var persistenceManager = await Singleton.Get<IPersistenceManager>();

            // Task.FromResult is already complete, so this await returns the new manager at once.
            return await Task.FromResult(new AccessoryManager(persistenceManager));
        }

        /// <summary>
        /// The persistence manager is the only declared dependency, matching the one singleton
        /// fetched in CreateInstance.
        /// </summary>
        public List<Type> Dependencies => new List<Type> { typeof(IPersistenceManager) };

        public ManagerInitializationMode InitializationMode => ManagerInitializationMode.Synchronous;
    }
}
