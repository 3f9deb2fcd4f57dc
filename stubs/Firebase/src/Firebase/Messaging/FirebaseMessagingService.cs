// Stand-in for Xamarin.Firebase.Messaging (not served): FirebaseMessagingService, receives push messages.
namespace Firebase.Messaging
{
    public class FirebaseMessagingService : Android.App.Service
    {
        /// <summary>
        /// The service is started, not bound: no binder.
        /// </summary>
        public override Android.OS.IBinder OnBind(Android.Content.Intent intent) => null;

        public virtual void OnMessageReceived(RemoteMessage message)
        {
        }
    }
}
