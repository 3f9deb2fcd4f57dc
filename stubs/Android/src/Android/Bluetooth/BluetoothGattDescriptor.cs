// Stand-in for Mono.Android (not served): Android.Bluetooth.BluetoothGattDescriptor, describes a characteristic.
namespace Android.Bluetooth
{
    public sealed class BluetoothGattDescriptor : Java.Lang.Object
    {
        internal BluetoothGattDescriptor()
        {
        }
    }
}
