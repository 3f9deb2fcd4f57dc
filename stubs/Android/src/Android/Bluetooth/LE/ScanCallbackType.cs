// Stand-in for Mono.Android (not served): Android.Bluetooth.LE.ScanCallbackType, why a result is reported.
namespace Android.Bluetooth.LE
{
    public enum ScanCallbackType
    {
        AllMatches = 1,
    }
}
