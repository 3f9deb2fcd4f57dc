// Stand-in for Mono.Android (not served): Android.Bluetooth.BluetoothGatt, a GATT connection to a device.
namespace Android.Bluetooth
{
    /// <summary>
    /// The connection never comes up, so no operation can be started: each returns false.
    /// </summary>
    public sealed class BluetoothGatt : Java.Lang.Object
    {
        internal BluetoothGatt(BluetoothDevice device)
        {
            Device = device;
        }

        public BluetoothDevice Device { get; }

        public bool DiscoverServices() => false;

        public bool ReadCharacteristic(BluetoothGattCharacteristic characteristic) => false;

        public bool WriteCharacteristic(BluetoothGattCharacteristic characteristic) => false;
    }
}
