// Stand-in for Mono.Android (not served): Android.Content.PM.PackageInfoFlags, what a package look-up should include.
using System;

namespace Android.Content.PM
{
    [Flags]
    public enum PackageInfoFlags
    {
        Activities = 1,
        Services = 4,
    }
}
