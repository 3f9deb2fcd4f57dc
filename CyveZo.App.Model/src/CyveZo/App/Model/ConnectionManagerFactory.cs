/*
 * Builds the connection manager for a factory that names the services it needs and asks for
 * synchronous initialization. CreateInstance constructs a FastConnectionManager with
 * HearingInstrumentCheckerJSON.Services, awaits its Initialize call and only then returns it,
 * typed as object.
 */
using BLE;
using Common;
using BLE.HI;
using Model;
using Model.MobileDevice;
using Model.PairingProvider;
using Persistence;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Model
{
    public class ConnectionManagerFactory : IManagerFactory, ICreator<object>
    {

        public async Task<object> CreateInstance()
        {
            // The manager takes its services from Singleton in Initialize; Dependencies makes sure
            // they are built first.
            var manager = new FastConnectionManager(HearingInstrumentCheckerJSON.Services);
            await manager.Initialize();

            return manager;
        }

        /// <summary>
        /// Builds a new list on every read, so a caller may change the returned list without
        /// affecting later reads.
        /// </summary>
        public List<Type> Dependencies
        {
            get
            {
                return new List<Type>() {
                    typeof(IPairingProvider),
                    typeof(IConnectionManagerConfiguration),
                    typeof(IPersistenceManager),
                    typeof(IHearingModel),
                    typeof(IBLEManager),
                    typeof(IHIPlatformDeviceManager),
                    typeof(IMobileDeviceCapabilities),
                    typeof(CyveZo.App.Tracing.ITracer)
                };
            }
        }
        /// <summary>
        /// Reports synchronous initialization even though CreateInstance itself returns a Task.
        /// </summary>
        public ManagerInitializationMode InitializationMode { get => ManagerInitializationMode.Synchronous; }

    }
}
