// Stand-in for Mono.Android (not served): Android.Content.PM.PackageInfo, what the host knows of an installed package.

namespace Android.Content.PM
{
    public class PackageInfo : Java.Lang.Object
    {
    }
}
