// Stand-in for Mono.Android (not served): Android.OS.BuildVersionCodes, the Android API levels.
namespace Android.OS
{
    public enum BuildVersionCodes
    {
        M = 23,
        N = 24,
        NMr1 = 25,
        O = 26,
        OMr1 = 27,
        P = 28,
        Q = 29,
        Tiramisu = 33,
    }
}
