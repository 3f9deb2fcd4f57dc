/*
 * Implements a characteristic whose reads and writes go to callbacks supplied at construction. The
 * permission flags in Properties gate both operations. A successful read stores its bytes in Data,
 * and every assignment to Data logs the old and new bytes and raises OnCharacteristicChanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Runtime.CompilerServices;
using Common.Logging;

namespace BLE
{
    public class BLECharacteristics : IBLECharacteristics
    {
        protected static readonly ILogger Logger = LogProvider.LogManager.GetLogger<BLECharacteristics>();

        private readonly BLEReadCallback _readCallback;
        private readonly BLEWriteCallback _writeCallback;

        public IBLEService Service { get; internal set; }
        public Guid UUID { get; private set; }
        public string Name { get; private set; }

        public event CharacteristicChanged OnCharacteristicChanged;

        private byte[] _data;

        public byte[] Data
        {
            get => _data;
            // The event fires on every assignment, even when the new bytes equal the old ones or
            // are null.
            set
            {
                Logger.Trace("Data changed for class {0} with UUID {1}. Old Data: {2}. New Data: {3}", Name ?? "Unknown", UUID, _data, value);
                _data = value;
                this.OnCharacteristicChanged?.Invoke(this);
            }
        }

        public BLEProperty Properties { get; internal set; }
        public List<IBLEDescriptor> Descriptors { get; private set; }

        public BLECharacteristics(Guid uuid, BLEProperty properties, BLEReadCallback readCallback, BLEWriteCallback writeCallback, string name = null, params BLEDescriptor[] descriptors)
        {
            UUID = uuid;
            Properties = properties;
            _readCallback = readCallback;
            _writeCallback = writeCallback;
            Name = name ?? uuid.ToString();
            Descriptors = descriptors.ToList<IBLEDescriptor>();
        }

        public Task<List<IBLEDescriptor>> DiscoverDescriptors()
        {
            // Returns the stored list itself inside an already completed task; no discovery takes
            // place.
            return Task.FromResult(Descriptors);
        }

        public async Task<BLEStatusCode> Read()
        {
            // Without the Read flag the callback is not called and Data keeps its old value.
            if (Properties.HasFlag(BLEProperty.Read))
            {
                var result = await _readCallback?.Invoke(this);
                // Assigning through the property raises OnCharacteristicChanged with the bytes
                // just read.
                Data = result;
                return BLEStatusCode.SUCCESS;
            }

            return BLEStatusCode.FAILED;
        }

        public async Task<BLEStatusCode> Write(byte[] data, bool reliable = false)
        {
            // Either write flag is enough. The bytes go to the callback and are not stored in
            // Data.
            if (Properties.HasFlag(BLEProperty.WriteWithoutResponse) || Properties.HasFlag(BLEProperty.Write))
            {
                await _writeCallback?.Invoke(this, data);
                return BLEStatusCode.SUCCESS;
            }

            return BLEStatusCode.FAILED;
        }

        public async Task<BLEStatusCode> Write(DataToWrite dateSource, bool reliable = false)
        {
            if (Properties.HasFlag(BLEProperty.WriteWithoutResponse) || Properties.HasFlag(BLEProperty.Write))
            {
                // The data source delegate runs only once the flags allow the write, so a refused
                // write never produces its bytes.
                await _writeCallback?.Invoke(this, dateSource.Invoke());
                return BLEStatusCode.SUCCESS;
            }

            return BLEStatusCode.FAILED;
        }
    }
}
