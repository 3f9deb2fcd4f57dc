using System;
using System.Linq;
using System.Threading.Tasks;
using CyveZo.XPlatform.RemoteCommunication.Contracts.Ble;

namespace BLE.XPlatform.RemoteCommunication
{
    /// <summary>
    /// A device the <see cref="XBLEManager"/> found, reached through the Bluetooth device.
    /// </summary>
    internal class XBleDevice : IBleDevice
    {
        private readonly XBLEManager owner;
        private readonly IBLEDevice device;

        internal XBleDevice(XBLEManager owner, IBLEDevice device, BLEAdvertisementPackage advertisement)
        {
            this.owner = owner;
            this.device = device;
            Advertisement = advertisement;
        }

        internal BLEAdvertisementPackage Advertisement { get; }

        public Guid DeviceId => device.UUID;

        public string Name => device.Name ?? Advertisement?.LocalName;

        public event EventHandler<CharacteristicValueEventArgs> ValueChanged;

        /// <exception cref="InvalidOperationException">the device does not connect</exception>
        public async Task ConnectAsync()
        {
            var state = await device.Connect();
            if (state != BLEDeviceState.Connected && state != BLEDeviceState.Discovered)
            {
                throw new InvalidOperationException("Device " + DeviceId + " did not connect: " + state);
            }
            await device.DiscoverServices();
        }

        public Task DisconnectAsync()
        {
            return device.Disconnect();
        }

        public async Task<byte[]> ReadAsync(Uuid service, Uuid characteristic)
        {
            var found = await FindAsync(service, characteristic);
            Check(await found.Read(), "Reading", characteristic);
            return found.Data;
        }

        public async Task WriteAsync(Uuid service, Uuid characteristic, byte[] data, bool withResponse)
        {
            var found = await FindAsync(service, characteristic);
            Check(await found.Write(data, withResponse || owner.ForceWriteReliable), "Writing", characteristic);
        }

        public async Task SubscribeAsync(Uuid service, Uuid characteristic)
        {
            var found = await FindAsync(service, characteristic);
            found.OnCharacteristicChanged += changed => ValueChanged?.Invoke(this, new CharacteristicValueEventArgs(service, characteristic, changed.Data));
        }

        /// <exception cref="InvalidOperationException">the device has no such characteristic</exception>
        private async Task<IBLECharacteristics> FindAsync(Uuid serviceId, Uuid characteristicId)
        {
            var service = device.Services?.FirstOrDefault(s => s.UUID == serviceId.Value)
                ?? throw new InvalidOperationException("Device " + DeviceId + " has no service " + serviceId);
            var characteristics = service.Characteristics?.Count > 0 ? service.Characteristics : await service.DiscoverCharacteristics();
            return characteristics?.FirstOrDefault(c => c.UUID == characteristicId.Value)
                ?? throw new InvalidOperationException("Service " + serviceId + " has no characteristic " + characteristicId);
        }

        private void Check(BLEStatusCode status, string operation, Uuid characteristic)
        {
            if (status != BLEStatusCode.SUCCESS)
            {
                throw new InvalidOperationException(operation + " " + characteristic + " of " + DeviceId + " failed: " + status);
            }
        }
    }
}
