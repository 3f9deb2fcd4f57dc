/*
 * Builds an AccessoryScanManager from the shared IBLEManager and IAccessoryManager obtained
 * through Singleton.Get. It declares synchronous initialization, with IBLEManager as its listed
 * dependency.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using CyveZo.App.Accessory.Managers;
using BLE;
using Common;
using Common.Logging;

namespace CyveZo.App.Accessory.Scanning
{
    public class AccessoryScanManagerFactory : IManagerFactory
    {
        public async Task<object> CreateInstance()
        {
            var bleManager = await Singleton.Get<IBLEManager>();
            var accessoryManager = await Singleton.Get<IAccessoryManager>();
     
            // Task.FromResult wraps the already built object, so this await completes at once.
            return await Task.FromResult(new AccessoryScanManager(bleManager, accessoryManager));
        }

        public List<Type> Dependencies =>
            new List<Type> { typeof(IBLEManager) };

        public ManagerInitializationMode InitializationMode => ManagerInitializationMode.Synchronous;
    }

}
