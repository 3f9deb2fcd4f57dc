using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using BLE.GATT;

namespace BLE.HI
{
    /// <summary>
    /// Platform where every property is a GATT characteristic of its own on the device, read,
    /// written and notified directly; the services and characteristics are those of the server
    /// description. Used as it is for the older native interfaces and third-party devices, and as
    /// the base of the handle-based platform for the characteristics outside its command channel.
    /// </summary>
    internal class CharacteristicsBasedPlatform : BasePlatform
    {
        private static readonly Common.Logging.ILogger logger = Common.Logging.LogProvider.LogManager.GetLogger<CharacteristicsBasedPlatform>();

        /// <summary>
        /// The link cipher; plain until a trusted bond sets session keys.
        /// </summary>
        internal IDeEncoder encoder = new PassthroughDeEncoder();

        /// <summary>
        /// Device characteristics found so far, by UUID; cleared when the link is set up again.
        /// </summary>
        private readonly Dictionary<Guid, IBLECharacteristics> _characteristics = new Dictionary<Guid, IBLECharacteristics>();

        public override async Task<byte[]> GetData(Guid uuid)
        {
            IBLECharacteristics characteristic = await FindCharacteristic(uuid);
            await characteristic.Read();
            return characteristic.Data;
        }

        public override async Task SetData(Guid uuid, byte[] data)
        {
            IBLECharacteristics characteristic = await FindCharacteristic(uuid);
            GATTCharacteristic description = serverDescription.LookupCharacteristicsByUUID(uuid);
            await characteristic.Write(data, description != null && description.SafeWrite);
        }

        /// <summary>
        /// Reads the properties one after the other; progress counts each one read.
        /// </summary>
        public override async Task Read(IHIProperty[] properties, HIProgressReading progress = null)
        {
            IHIProperty[] toRead = (properties ?? new IHIProperty[0]).Where(p => p != null).ToArray();
            for (int i = 0; i < toRead.Length; i++)
            {
                await toRead[i].Read();
                progress?.Invoke(this, i + 1, toRead.Length);
            }
            if (toRead.Length == 0)
            {
                progress?.Invoke(this, 1, 1);
            }
        }

        public override Task AddChangeListeners(IHIProperty[] properties, PropertyChanged changeListeners)
        {
            foreach (IHIProperty property in properties ?? new IHIProperty[0])
            {
                if (property != null)
                {
                    property.OnPropertyChanged += changeListeners;
                }
            }
            return Task.FromResult(true);
        }

        /// <summary>
        /// Creates the property whose class the description names under that RefName, bound to
        /// the characteristic's UUID. A name the description does not hold creates nothing.
        /// </summary>
        internal override async Task InitializeProperty(string name, bool create = true, bool force = false)
        {
            if (properties.ContainsKey(name) && !force)
            {
                return;
            }
            GATTCharacteristic description = serverDescription.LookupCharacteristicsByRefName(name);
            if (description == null || !create)
            {
                return;
            }
            IHIProperty property = CreateProperty(description);
            if (property == null)
            {
                logger.Warn("Could not create property for {0}, {1}", description.Name, description.UUID);
                return;
            }
            await property.Initialize(this, description.Name, new Guid(description.UUID));
            properties[name] = property;
        }

        internal override async void AddDeviceListener(Guid uuid)
        {
            try
            {
                IBLECharacteristics characteristic = await FindCharacteristic(uuid);
                characteristic.OnCharacteristicChanged -= CharacteristicChanged;
                characteristic.OnCharacteristicChanged += CharacteristicChanged;
            }
            catch (BLEDeviceException e)
            {
                logger.Warn(e, "Could not listen to {0}", uuid);
            }
        }

        internal override void RemoveDeviceListener(Guid uuid)
        {
            if (_characteristics.TryGetValue(uuid, out IBLECharacteristics characteristic))
            {
                characteristic.OnCharacteristicChanged -= CharacteristicChanged;
            }
        }

        /// <summary>
        /// After a reconnect the device hands out new characteristic objects: the cache is dropped
        /// and the UUIDs that have listeners are subscribed again.
        /// </summary>
        internal override Task ReInitializeAfterReconnect()
        {
            foreach (IBLECharacteristics characteristic in _characteristics.Values)
            {
                characteristic.OnCharacteristicChanged -= CharacteristicChanged;
            }
            _characteristics.Clear();
            foreach (Guid uuid in listeners.Keys.ToList())
            {
                AddDeviceListener(uuid);
            }
            return Task.FromResult(true);
        }

        /// <summary>
        /// The device characteristic with this UUID, from the service the description puts it in
        /// (or from any service when the description does not say).
        /// </summary>
        private async Task<IBLECharacteristics> FindCharacteristic(Guid uuid)
        {
            if (_characteristics.TryGetValue(uuid, out IBLECharacteristics cached))
            {
                return cached;
            }
            GATTCharacteristic description = serverDescription?.LookupCharacteristicsByUUID(uuid);
            string service = description?.Service?.UUID;
            List<Guid> serviceUUIDs = string.IsNullOrEmpty(service) ? null : new List<Guid> { new Guid(service) };
            foreach (IBLEService s in await device.DiscoverServices(serviceUUIDs))
            {
                IBLECharacteristics found = (await s.DiscoverCharacteristics(new List<Guid> { uuid })).FirstOrDefault(c => c.UUID == uuid);
                if (found != null)
                {
                    _characteristics[uuid] = found;
                    return found;
                }
            }
            throw new HIUnsupportedException(device);
        }
    }
}
