// Stand-in for Mono.Android (not served): Android.Bluetooth.LE.BluetoothLeScanner, runs LE scans.
namespace Android.Bluetooth.LE
{
    /// <summary>
    /// No device is in range, so a running scan reports nothing to its callback.
    /// </summary>
    public sealed class BluetoothLeScanner : Java.Lang.Object
    {
        internal BluetoothLeScanner()
        {
        }

        public void StartScan(ScanCallback callback)
        {
        }

        public void StopScan(ScanCallback callback)
        {
        }
    }
}
