// Stand-in for Mono.Android (not served): Android.OS.IBinder, a handle to talk to a service.

namespace Android.OS
{
    public interface IBinder
    {
    }
}
