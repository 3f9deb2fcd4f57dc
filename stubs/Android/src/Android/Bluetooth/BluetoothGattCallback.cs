// Stand-in for Mono.Android (not served): Android.Bluetooth.BluetoothGattCallback, hears GATT results.
namespace Android.Bluetooth
{
    /// <summary>
    /// Lacks Android's newer overloads that pass the value as bytes, and OnPhyRead, OnPhyUpdate and
    /// OnServiceChanged, so those overrides have nothing to bind to.
    /// </summary>
    public abstract class BluetoothGattCallback : Java.Lang.Object
    {
        public virtual void OnCharacteristicChanged(BluetoothGatt gatt, BluetoothGattCharacteristic characteristic)
        {
        }

        public virtual void OnCharacteristicRead(BluetoothGatt gatt, BluetoothGattCharacteristic characteristic, GattStatus status)
        {
        }

        public virtual void OnCharacteristicWrite(BluetoothGatt gatt, BluetoothGattCharacteristic characteristic, GattStatus status)
        {
        }

        public virtual void OnConnectionStateChange(BluetoothGatt gatt, GattStatus status, ProfileState newState)
        {
        }

        public virtual void OnDescriptorRead(BluetoothGatt gatt, BluetoothGattDescriptor descriptor, GattStatus status)
        {
        }

        public virtual void OnDescriptorWrite(BluetoothGatt gatt, BluetoothGattDescriptor descriptor, GattStatus status)
        {
        }

        public virtual void OnMtuChanged(BluetoothGatt gatt, int mtu, GattStatus status)
        {
        }

        public virtual void OnReadRemoteRssi(BluetoothGatt gatt, int rssi, GattStatus status)
        {
        }

        public virtual void OnReliableWriteCompleted(BluetoothGatt gatt, GattStatus status)
        {
        }

        public virtual void OnServicesDiscovered(BluetoothGatt gatt, GattStatus status)
        {
        }
    }
}
