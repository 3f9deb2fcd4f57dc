// Stand-in for Mono.Android (not served): Android.OS.BuildVersionCodes, the Android API levels.
namespace Android.OS
{
    public enum BuildVersionCodes
    {
        Tiramisu = 33,
    }
}
