// Stand-in for Mono.Android (not served): Android.Bluetooth.ProfileType, a Bluetooth profile.
namespace Android.Bluetooth
{
    public enum ProfileType
    {
        Gatt = 7,

        HearingAid = 21,
    }
}
