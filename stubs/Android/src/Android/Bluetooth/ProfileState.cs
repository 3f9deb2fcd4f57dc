// Stand-in for Mono.Android (not served): Android.Bluetooth.ProfileState, a profile's connection state.
namespace Android.Bluetooth
{
    public enum ProfileState
    {
        Disconnected = 0,
        Connecting = 1,
        Connected = 2,
        Disconnecting = 3,
    }
}
