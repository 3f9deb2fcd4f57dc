// Stand-in for Mono.Android (not served): Android.Bluetooth.BluetoothSocket, a connected L2CAP channel.
namespace Android.Bluetooth
{
    public sealed class BluetoothSocket : Java.Lang.Object
    {
        internal BluetoothSocket()
        {
        }
    }
}
