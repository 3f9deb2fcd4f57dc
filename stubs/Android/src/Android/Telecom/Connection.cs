// Stand-in for Mono.Android (not served): Android.Telecom.Connection, one call of a connection service.

namespace Android.Telecom
{
    public abstract class Connection : Java.Lang.Object
    {
    }
}
