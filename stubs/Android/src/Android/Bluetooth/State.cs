// Stand-in for Mono.Android (not served): Android.Bluetooth.State, the adapter's power state.
namespace Android.Bluetooth
{
    public enum State
    {
        On = 12,
    }
}
