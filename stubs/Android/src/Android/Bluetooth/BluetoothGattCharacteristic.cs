// Stand-in for Mono.Android (not served): Android.Bluetooth.BluetoothGattCharacteristic, a value of a GATT service.
using System.Collections.Generic;
using System.Linq;
using Java.Util;

namespace Android.Bluetooth
{
    public sealed class BluetoothGattCharacteristic : Java.Lang.Object
    {
        /// <summary>
        /// Internal here: Android's public constructor with properties and permissions, and
        /// WriteType, have no counterpart.
        /// </summary>
        internal BluetoothGattCharacteristic(BluetoothGattService service, UUID uuid)
        {
            Service = service;
            Uuid = uuid;
        }

        public BluetoothGattService Service { get; }

        public UUID Uuid { get; }

        public GattProperty Properties { get; internal set; }

        public IList<BluetoothGattDescriptor> Descriptors { get; } = new List<BluetoothGattDescriptor>();

        internal byte[] Value { get; set; }

        public byte[] GetValue() => Value;

        public bool SetValue(byte[] value)
        {
            Value = value;
            return true;
        }

        public BluetoothGattDescriptor GetDescriptor(UUID uuid) => Descriptors.FirstOrDefault(d => d.Uuid.Equals(uuid));
    }
}
