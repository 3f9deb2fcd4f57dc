// Stand-in for Mono.Android (not served): Android.Bluetooth.GattStatus, the result of a GATT operation.
namespace Android.Bluetooth
{
    public enum GattStatus
    {
        Success = 0,
        ReadNotPermitted = 2,
        WriteNotPermitted = 3,
        ConnectionTimedOut = 147,
    }
}
