/*
 * Builds a GATTDescriptionManager and awaits its initialization before returning it, reporting no
 * dependencies and active initialization.
 */
using System;
using System.Collections.Generic;
using CyveZo.App.Common;
using System.Threading.Tasks;

namespace CyveZo.App.HI.GATT
{
    public class BLENameManagerFactory : IManagerFactory
    {
        /// <summary>
        /// Returned as object, so callers must cast it to use the manager.
        /// </summary>
        public async Task<object> CreateInstance()
        {
            var manager = new GATTDescriptionManager();
            await manager.InitializeService();
            return manager;
        }

        public List<Type> Dependencies => null;

        public ManagerInitializationMode InitializationMode => ManagerInitializationMode.Active;
    }
}
