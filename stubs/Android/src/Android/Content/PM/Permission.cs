// Stand-in for Mono.Android (not served): Android.Content.PM.Permission, whether a permission is held.
namespace Android.Content.PM
{
    public enum Permission
    {
        Granted = 0,
        Denied = -1,
    }
}
