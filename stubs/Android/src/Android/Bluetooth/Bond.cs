// Stand-in for Mono.Android (not served): Android.Bluetooth.Bond, a device's bonding state.
namespace Android.Bluetooth
{
    public enum Bond
    {
        None = 10,
        Bonding = 11,
        Bonded = 12,
    }
}
