// Stand-in for Mono.Android (not served): Android.Telecom.ConnectionService, a service that makes the calls of an app.

namespace Android.Telecom
{
    public abstract class ConnectionService : Android.App.Service
    {
    }
}
