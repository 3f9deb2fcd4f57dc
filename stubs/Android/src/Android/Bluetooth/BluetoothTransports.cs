// Stand-in for Mono.Android (not served): Android.Bluetooth.BluetoothTransports, the transport a GATT connection uses.
namespace Android.Bluetooth
{
    public enum BluetoothTransports
    {
        Le = 2,
    }
}
