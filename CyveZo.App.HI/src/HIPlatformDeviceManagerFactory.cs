/*
 * Supplies HIPlatformDeviceManager instances to the manager framework, passing along the optional
 * key; it declares no dependencies and asks for on-demand initialization.
 */
using CyveZo.App.Common;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace CyveZo.App.HI
{
    public class HIPlatformDeviceManagerFactory : IManagerFactory
    {
        private readonly byte[] _key;

        public HIPlatformDeviceManagerFactory(byte[] key = null)
        {
            _key = key;
        }

        public Task<object> CreateInstance()
        {
            // Each call builds a new manager holding the same key array reference.
            return Task.FromResult<object>(new HIPlatformDeviceManager(_key));
        }

        public List<Type> Dependencies
        {
            get
            {
                return null;
            }
        }

        public ManagerInitializationMode InitializationMode
        {
            get { return ManagerInitializationMode.OnDemand; }
        }
    }
}
