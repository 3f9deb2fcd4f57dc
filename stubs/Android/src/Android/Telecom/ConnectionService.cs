// Stand-in for Mono.Android (not served): Android.Telecom.ConnectionService, a service that makes the calls of an app.
using Android.App;
using Android.Content;
using Android.OS;

namespace Android.Telecom
{
    /// <summary>
    /// Makes no connection unless the app's service does.
    /// </summary>
    public abstract class ConnectionService : Service
    {
        public override IBinder OnBind(Intent intent) => null;

        public virtual Connection OnCreateIncomingConnection(PhoneAccountHandle connectionManagerPhoneAccount, ConnectionRequest request) => null;

        public virtual void OnCreateIncomingConnectionFailed(PhoneAccountHandle connectionManagerPhoneAccount, ConnectionRequest request)
        {
        }

        public virtual Connection OnCreateOutgoingConnection(PhoneAccountHandle connectionManagerPhoneAccount, ConnectionRequest request) => null;

        public virtual void OnCreateOutgoingConnectionFailed(PhoneAccountHandle connectionManagerPhoneAccount, ConnectionRequest request)
        {
        }
    }
}
