/*
 * Turns a BLE device into an IHIPlatform by probing its GATT services, and caches one platform per
 * device. Connect serializes work per device through an async lock and raises the MTU. It then
 * tries DFU detection first. Next it tries GN detection, which checks for P6-and-later by
 * characteristics and version byte and otherwise for P5 or classic. Last it tries the LEA
 * third-party service, and it keeps the first match. A match is initialized and stored in
 * _devices, which Get reads and both Disconnect overloads remove from, while the key given at
 * construction goes only to handle-based platforms.
 */
using CyveZo.App.BLE;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CyveZo.App.Common;
using CyveZo.App.Common.Logging;
using Nito.AsyncEx;
using CyveZo.App.HI.GATT;
using CyveZo.App.HI.GN;

namespace CyveZo.App.HI
{
    internal class HIPlatformDeviceManager : IHIPlatformDeviceManager
    {
        /// <summary>
        /// Cache of initialized platforms keyed by device; an entry appears only after
        /// InitializePlatform completed, so Get returns null for a device still connecting or never
        /// matched.
        /// </summary>
        private readonly Dictionary<IBLEDevice, IHIPlatform> _devices = new Dictionary<IBLEDevice, IHIPlatform>();

        /// <summary>
        /// One AsyncLock per device, created on its first Connect and never removed, so repeated
        /// connects to one device queue up while different devices proceed in parallel.
        /// </summary>
        private readonly Dictionary<IBLEDevice, AsyncLock> _deviceLocks = new Dictionary<IBLEDevice, AsyncLock>();

        /// <summary>
        /// Guards only the creation of entries in _deviceLocks, not the connect work itself.
        /// </summary>
        private readonly AsyncLock _deviceLocksLock = new AsyncLock();

        private static readonly ILogger logger = LogProvider.LogManager.GetLogger<HIPlatformDeviceManager>();

        /// <summary>
        /// Passed unchanged to every HandleBasedPlatform built here, on both the DFU and GN paths;
        /// it is null when the factory was given no key.
        /// </summary>
        internal readonly byte[] baseKey;

        private static readonly List<Guid> dfuServiceUUIDs = new List<Guid>(new Guid[]
	    {
		    GNConstants.DFUService
		});

        /// <summary>
        /// Default service filter used when Connect receives no UUIDs.
        /// </summary>
        private static readonly List<Guid> gnServiceUUIDs = new List<Guid>(new []{GNConstants.GNService});

        private static readonly List<Guid> p5ServiceUUIDs = new List<Guid>(new[]
        {
            GNConstants.P5Service
        });

        private static readonly List<Guid> leaServiceUUIDs = new List<Guid>(new[]
        {
            GNConstants.LeaService
        });

        public HIPlatformDeviceManager(byte[] key)
        {
            baseKey = key;
        }

        /// <summary>
        /// Returns the cached platform if one exists, otherwise detects and initializes one, and
        /// returns null when no detector matches. Order matters: a device exposing the DFU service
        /// with both DFU characteristics becomes a DFU platform even if GN services are also
        /// present. If InitializePlatform throws, nothing is cached and the using block still
        /// releases the lock, so a later call retries detection.
        /// </summary>
        public async Task<IHIPlatform> Connect(IBLEDevice device, List<Guid> serviceUUIDs, CancellationToken token = default(CancellationToken))
        {
            var descriptionManager = await Singleton.Get<IGATTDescriptionManager>();

            var deviceUUIDs = FallbackForServiceUUIDS(serviceUUIDs);

            // Held across the whole check, detect and initialize sequence so two concurrent calls
            // for one device cannot both detect and then collide on _devices.Add, which throws on
            // a duplicate key.
            using (await ExclusiveDeviceLock(device))
            {
                IHIPlatform platform;

                if (!this._devices.TryGetValue(device, out platform))
                {
                    logger.Trace("{0} connecting for platform", device.UUID);

                    // Requested before any discovery, so every probe below runs at
                    // GNConstants.NormalMTU.
                    await device.RequestMTU(GNConstants.NormalMTU);

                    platform = await DetectAndCreateDFUPlatform(device, descriptionManager);

                    if (platform == null)
                    {
                        platform = await DetectAndCreateHIPlatform(device, descriptionManager, deviceUUIDs);

                        if (platform == null)
                        {
                            platform = await DetectAndCreateThirdParty(device, descriptionManager);
                        }
                    }

                    if (platform != null)
                    {
                        await platform.InitializePlatform(device, platform.ServerDescription);
                        lock (this._devices)
                        {
                            this._devices.Add(device, platform);
                        }
                    }
                }
            }

            logger.Trace("{0} Returning platform", device.UUID);

            // Reads back from the cache instead of returning the local, so a failed detection
            // yields null and an already cached platform is returned as is.
            return this.Get(device);
        }

        /// <summary>
        /// Example: null or an empty list yields the shared gnServiceUUIDs list, while a non-empty
        /// list is returned as the same instance.
        /// </summary>
        private List<Guid> FallbackForServiceUUIDS(List<Guid> serviceUUIDs)
        {
            if (serviceUUIDs == null || !serviceUUIDs.Any())
                return gnServiceUUIDs;
            
            return serviceUUIDs;
        }

        public IHIPlatform Get(IBLEDevice device)
        {
            IHIPlatform hiPlat;
            if (this._devices.TryGetValue(device, out hiPlat))
            {
                return hiPlat;
            }
            return null;
        }

        /// <summary>
        /// Only BasePlatform instances are handled; any other IHIPlatform is left untouched and
        /// stays cached. The cache entry is dropped before the platform disconnects, so Get already
        /// returns null during the disconnect.
        /// </summary>
        public void Disconnect(IHIPlatform platform)
        {
            if (platform is BasePlatform p)
            {
                if (this._devices.ContainsKey(p.device))
                {
                    _devices.Remove(p.device);
                }
                p.Disconnect();
            }
        }

        /// <summary>
        /// Calls device.Disconnect whether or not a platform was cached for it; the device's entry
        /// in _deviceLocks is kept.
        /// </summary>
        public void Disconnect(IBLEDevice device)
        {
            if (this._devices.ContainsKey(device))
            {
                _devices.Remove(device);
            }
            device.Disconnect();
        }

        /// <summary>
        /// Disposing the returned IDisposable releases the per-device lock. The lookup is repeated
        /// under _deviceLocksLock so two first-time callers for one device share one AsyncLock
        /// instead of both calling Add.
        /// </summary>
        private async Task<IDisposable> ExclusiveDeviceLock(IBLEDevice device)
        {
            AsyncLock deviceLock;

            if (!this._deviceLocks.TryGetValue(device, out deviceLock))
            {
                using (await this._deviceLocksLock.LockAsync())
                {
                    if (!this._deviceLocks.TryGetValue(device, out deviceLock))
                    {
                        this._deviceLocks.Add(device, deviceLock = new AsyncLock());
                    }
                }
            }

            return await deviceLock.LockAsync();
        }

        /// <summary>
        /// Any discovered service matching the filter counts as a hit. The P6-and-later check runs
        /// first, and the P5 or classic check runs only when it returns null; with no hit the
        /// result is null.
        /// </summary>
        private async Task<IHIPlatform> DetectAndCreateHIPlatform(IBLEDevice device, IGATTDescriptionManager descriptionManager, List<Guid> serviceUUIDs)
        {
            logger.Trace("{0} checking GN Services ({1})", device.UUID, string.Join(",", serviceUUIDs));

            var gnServices = await device.DiscoverServices(serviceUUIDs);
            if (gnServices.Any())
            {
                logger.Trace("{0} found GN Services", device.UUID);
                var platform = await DetectAndCreateP6AndLater(device, descriptionManager, gnServices);

                if (platform == null)
                    platform = await DetectAndCreateP5OrEalier(device, descriptionManager, gnServices);

                return platform;
            }

            return null;
        }

        /// <summary>
        /// Applies only when the plain GN service is among the discovered ones, so a custom filter
        /// without it makes this return null. A further discovery for the P5 service picks between
        /// P5 and Classic, each with its own server description.
        /// </summary>
        private async Task<IHIPlatform> DetectAndCreateP5OrEalier(IBLEDevice device, IGATTDescriptionManager descriptionManager, List<IBLEService> gnServices)
        {
            if (gnServices.Any(s => s.UUID == GNConstants.GNService))
            {
                logger.Trace("{0} checking P5 Services ({1})", device.UUID, string.Join(",", p5ServiceUUIDs));
                var haveP5Service = (await device.DiscoverServices(p5ServiceUUIDs)).Any();

                var platform = new CharacteristicsBasedPlatform
                {
                    InterfaceType = haveP5Service ? HIInterfaceType.P5 : HIInterfaceType.Classic,
                    serverDescription = await descriptionManager.GetDescription(haveP5Service ? GATTDescriptionPlatform.P5 : GATTDescriptionPlatform.Basic)
                };
                return platform;
            }

            return null;
        }

        /// <summary>
        /// The first service exposing all three of command, notify and version characteristics
        /// wins, and its version byte picks interface type and description. An OTC service maps the
        /// version through the OTC mapping and any other service through the GN one. The platform
        /// receives every discovered service UUID, not only the matching one.
        /// </summary>
        private async Task<IHIPlatform> DetectAndCreateP6AndLater(IBLEDevice device, IGATTDescriptionManager descriptionManager, List<IBLEService> gnServices)
        {
            foreach (var service in gnServices)
            {
                var characteristicUUIDs = new List<Guid> { GNConstants.GNCommand, GNConstants.GNNotify, GNConstants.GNVersion };
                var characteristics = await service.DiscoverCharacteristics(characteristicUUIDs);

                if (characteristics.Count == characteristicUUIDs.Count)
                {
                    var versionCharacteristic = characteristics.First(e => e.UUID == GNConstants.GNVersion);
                    // Read fills versionCharacteristic.Data, of which only the first byte is used.
                    await versionCharacteristic.Read();

                    var gnVersion = new GnVersionConverter(versionCharacteristic.Data[0]);
                    var gattDescriptionPlatform = service.UUID != GNConstants.OTCService ? gnVersion.ToGattDescriptionGNPlatform() : gnVersion.ToGattDescriptionOTCPlatform();
                    
                    var platform = new HandleBasedPlatform(false, baseKey, gnServices.Select(s => s.UUID).ToList())
                    {
                        InterfaceType = gnVersion.ToHiInterfaceType(),
                        serverDescription = await descriptionManager.GetDescription(gattDescriptionPlatform),
                    };

                    return platform;
                }
            }

            return null;
        }

        /// <summary>
        /// Matches only when every requested LEA UUID comes back, which here is the single LEA
        /// service.
        /// </summary>
        private async Task<IHIPlatform> DetectAndCreateThirdParty(IBLEDevice device, IGATTDescriptionManager descriptionManager)
        {
            logger.Trace("{0} checking LEA Services ({1})", device.UUID, string.Join(",", leaServiceUUIDs));
            var leaServices = await device.DiscoverServices(leaServiceUUIDs);

            if (leaServices.Count == leaServiceUUIDs.Count)
            {
                logger.Trace("{0} found LEA Services", device.UUID);

                var platform = new CharacteristicsBasedPlatform
                {
                    InterfaceType = HIInterfaceType.ThirdParty,
                    serverDescription = await descriptionManager.GetDescription(GATTDescriptionPlatform.NonGN)
                };
                return platform;
            }

            return null;
        }

        /// <summary>
        /// Requires the DFU service and, on it, both DFU command and notify characteristics. The
        /// platform is built with the first argument true, where the GN path passes false, and it
        /// uses the Palpatine6DFU description.
        /// </summary>
        private async Task<IHIPlatform> DetectAndCreateDFUPlatform(IBLEDevice device, IGATTDescriptionManager descriptionManager)
        {
            logger.Trace("{0} checking DFU Services ({1})", device.UUID, string.Join(",", dfuServiceUUIDs));
            
            var dfuServices = await device.DiscoverServices(dfuServiceUUIDs);

            if (dfuServices.Count == dfuServiceUUIDs.Count)
            {
                logger.Trace("{0} found DFU Services", device.UUID);

                foreach (var service in dfuServices)
                {
                    var characteristicUUIDs = new List<Guid> { GNConstants.DFUCommand, GNConstants.DFUNotify };

                    var characteristics = await service.DiscoverCharacteristics(characteristicUUIDs);

                    if (characteristics.Count == characteristicUUIDs.Count)
                    {
                        var platform = new HandleBasedPlatform(true, baseKey, dfuServices.Select(s => s.UUID).ToList())
                        {
                            InterfaceType = HIInterfaceType.DFU,
                            serverDescription = await descriptionManager.GetDescription(GATTDescriptionPlatform.Palpatine6DFU)
                        };
                        return platform;
                    }
                }
            }
            return null;
        }
    }
}
