using BLE;
using Common;
using BLE.HI;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Model.Managers.Scanning
{
    /// <summary>
    /// Class instantiating a BLEScanManager
    /// </summary>
    public class BleScanManagerFactory : IManagerFactory
    {
        /// <summary>
        /// Creates a scanning manger instance.
        /// </summary>
        public async Task<object> CreateInstance()
        {
            // Resolves the same two services named in Dependencies, in the order the constructor
            // takes them. Keep both lists in step when the constructor changes.
            IBLEManager bleManager = await Singleton.Get<IBLEManager>();
            IHIPlatformDeviceManager hiDeviceManager = await Singleton.Get<IHIPlatformDeviceManager>();

            return new BleScanManager(bleManager, hiDeviceManager);
        }

        /// <summary>
        /// List of dependencies
        /// </summary>
        public List<Type> Dependencies => new List<Type> { typeof(IBLEManager), typeof(IHIPlatformDeviceManager) };

        /// <summary>
        /// Initialization Mode of manager
        /// </summary>
        public ManagerInitializationMode InitializationMode => ManagerInitializationMode.CreateOnFirstGet;

    }
}
