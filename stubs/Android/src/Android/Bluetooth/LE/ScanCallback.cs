// Stand-in for Mono.Android (not served): Android.Bluetooth.LE.ScanCallback, hears the results of a scan.
namespace Android.Bluetooth.LE
{
    public abstract class ScanCallback : Java.Lang.Object
    {
        public virtual void OnScanResult(ScanCallbackType callbackType, ScanResult result)
        {
        }
    }
}
