// Stand-in for Mono.Android (not served): Android.Bluetooth.LE.ScanResult, one advertisement heard in a scan.
namespace Android.Bluetooth.LE
{
    public sealed class ScanResult : Java.Lang.Object
    {
        internal ScanResult(BluetoothDevice device, int rssi, ScanRecord scanRecord)
        {
            Device = device;
            Rssi = rssi;
            ScanRecord = scanRecord;
        }

        public BluetoothDevice Device { get; }

        public int Rssi { get; }

        public ScanRecord ScanRecord { get; }
    }
}
