/*
 * Stands in for a connected BLE device that is also its own single service. Add<T> adds a
 * characteristic to a GATT service description, with the property type's full name as RefName, and
 * keeps a FakeCharacteristic under a fresh Guid. Connect runs CharacteristicsBasedPlatform over
 * this device and that description. Writes made through the platform are recorded and echoed back
 * as notifications, so the value written becomes the device's value. Notify lets a test send a
 * value the way the device would.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using BLE;
using BLE.GATT;
using BLE.HI;
using Common;
using CyveZo.App.Tracing;

namespace Gandalf.Tests.BLE
{
    /// <summary>
    /// A connected device with one service whose characteristics keep what is written and echo it
    /// as a notification, plus the platform that the app runs over it.
    /// </summary>
    public class FakeInstrument : IBLEDevice, IBLEService
    {
        /// <summary>
        /// Static, so every instance and every description share one service UUID for the process.
        /// </summary>
        public static readonly Guid ServiceUuid = Guid.NewGuid();
        private readonly Dictionary<Guid, FakeCharacteristic> _characteristics = new Dictionary<Guid, FakeCharacteristic>();
        private readonly GATTServiceDescription _service = new GATTServiceDescription
        {
            Name = "GN", UUID = ServiceUuid.ToString(), Characteristics = new List<GATTCharacteristic>()
        };

        /// <summary>
        /// Runs once, before the first instance; it sets the process-wide ITracer, writing into the
        /// temp directory.
        /// </summary>
        static FakeInstrument()
        {
            var tracer = new FileTracer { EnvironmentVariables = new FileTracerEnvironmentVariables(Path.GetTempPath()) };
            tracer.Initialize();
            Singleton.SetSingleton<ITracer>(tracer);
        }

        /// <summary>Describes property T on a characteristic of its own holding the given bytes.</summary>
        public FakeCharacteristic Add<T>(params byte[] value) where T : IHIProperty
        {
            // The Guid's string form goes into the description and the Guid itself keys the
            // dictionary; the indexer relies on parsing one back into the other.
            var uuid = Guid.NewGuid();
            _service.Characteristics.Add(new GATTCharacteristic
            {
                Name = typeof(T).Name, UUID = uuid.ToString(), RefName = typeof(T).FullName,
                Readable = true, Writable = true, Notifying = true, Service = _service,
            });
            // Returned so the test can read Written or call Notify on the new characteristic.
            return _characteristics[uuid] = new FakeCharacteristic(this, uuid) { Data = value };
        }

        /// <summary>
        /// Finds the description whose RefName is the type's full name, parses its UUID and looks
        /// up the fake. Single throws if that property was added zero times or twice.
        /// </summary>
        public FakeCharacteristic this[Type property] =>
            _characteristics[new Guid(_service.Characteristics.Single(c => c.RefName == property.FullName).UUID)];

        /// <summary>
        /// Add every property before calling this; the platform is given the description as it
        /// stands at that moment.
        /// </summary>
        internal async Task<IHIPlatform> Connect()
        {
            var platform = new CharacteristicsBasedPlatform { InterfaceType = HIInterfaceType.Palpatine6 };
            await platform.InitializePlatform(this, new GATTServerDescription { Name = "fake", Services = new List<GATTServiceDescription> { _service } });
            return platform;
        }

        /// <summary>
        /// Handlers are dropped, so these events never fire.
        /// </summary>
        public event DeviceStateChanged OnDeviceStateChanged { add { } remove { } }
        public event RSSINotify OnRSSIReceived { add { } remove { } }
        public event DeviceBondStateChanged OnDeviceBondStateChanged { add { } remove { } }
        public event DeviceNameChanged OnDeviceNameChanged { add { } remove { } }
        public string Name => "fake";
        public Guid UUID { get; } = Guid.NewGuid();
        /// <summary>
        /// RequestMTU returns 23 whatever size is asked for.
        /// </summary>
        public uint MTU => 23;
        public BLEDeviceState State => BLEDeviceState.Connected;
        public BLEBondState BondedState => BLEBondState.Bonded;
        public bool ReconnectOnDisconnect { get; set; }
        public List<IBLEService> Services => new List<IBLEService> { this };
        public Task<BLEDeviceState> Connect(int timeout = -1, bool autoConnect = true, CancellationToken cancellation = default) => Task.FromResult(State);
        public Task<BLEDeviceState> Disconnect() => Task.FromResult(BLEDeviceState.Disconnected);
        /// <summary>
        /// A null list means all services; otherwise this service is returned only if its UUID is
        /// in the list, and an empty list if not.
        /// </summary>
        public Task<List<IBLEService>> DiscoverServices(List<Guid> serviceUUIDs = null) =>
            Task.FromResult(serviceUUIDs == null || serviceUUIDs.Contains(ServiceUuid) ? Services : new List<IBLEService>());
        public Task RefreshDeviceCache() => Task.CompletedTask;
        public Task<BLEBondState> CreateBond() => Task.FromResult(BondedState);
        public Task<uint> RequestMTU(uint request) => Task.FromResult(MTU);
        public Task<IBLEL2CAPChannel> OpenL2CAPChannel(int psm) => throw new NotSupportedException();

        IBLEDevice IBLEService.Device => this;
        /// <summary>
        /// A new list on each get, in the dictionary's order.
        /// </summary>
        public List<IBLECharacteristics> Characteristics => _characteristics.Values.Cast<IBLECharacteristics>().ToList();
        public Task<List<IBLECharacteristics>> DiscoverCharacteristics(List<Guid> uuids = null) =>
            Task.FromResult(Characteristics.Where(c => uuids == null || uuids.Contains(c.UUID)).ToList());
    }

    public class FakeCharacteristic : IBLECharacteristics
    {
        /// <summary>
        /// Every write in the order made, including those given through a DataToWrite delegate.
        /// </summary>
        public readonly List<byte[]> Written = new List<byte[]>();

        public FakeCharacteristic(IBLEService service, Guid uuid)
        {
            Service = service;
            UUID = uuid;
        }

        public IBLEService Service { get; }
        public Guid UUID { get; }
        public string Name => UUID.ToString();
        public byte[] Data { get; set; }
        public BLEProperty Properties => default;
        public event CharacteristicChanged OnCharacteristicChanged;
        public List<IBLEDescriptor> Descriptors => new List<IBLEDescriptor>();

        /// <summary>The device sends a new value.</summary>
        public void Notify(params byte[] value)
        {
            // Data is set before the event, so handlers that read Data see the new value.
            Data = value;
            OnCharacteristicChanged?.Invoke(this);
        }

        public Task<BLEStatusCode> Write(byte[] data, bool reliable = false)
        {
            Written.Add(data);
            // The echo makes each write show up as a change of the characteristic's value.
            Notify(data);
            return Task.FromResult(BLEStatusCode.SUCCESS);
        }

        /// <summary>
        /// The delegate is called at the time of the write.
        /// </summary>
        public Task<BLEStatusCode> Write(DataToWrite dataSource, bool reliable = false) => Write(dataSource(), reliable);
        /// <summary>
        /// Reading leaves Data as it is.
        /// </summary>
        public Task<BLEStatusCode> Read() => Task.FromResult(BLEStatusCode.SUCCESS);
        public Task<List<IBLEDescriptor>> DiscoverDescriptors() => Task.FromResult(Descriptors);
    }
}
