// Stand-in for Mono.Android (not served): Android.Bluetooth.BluetoothGattCharacteristic, a value of a GATT service.
using Java.Util;

namespace Android.Bluetooth
{
    public sealed class BluetoothGattCharacteristic : Java.Lang.Object
    {
        internal BluetoothGattCharacteristic(BluetoothGattService service, UUID uuid)
        {
            Service = service;
            Uuid = uuid;
        }

        public BluetoothGattService Service { get; }

        public UUID Uuid { get; }

        internal byte[] Value { get; set; }

        public byte[] GetValue() => Value;
    }
}
