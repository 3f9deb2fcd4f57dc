// Stand-in for Xamarin.Firebase.Messaging (not served): FirebaseMessagingService, receives push messages.
namespace Firebase.Messaging
{
    public class FirebaseMessagingService : Android.App.Service
    {
        public virtual void OnMessageReceived(RemoteMessage message)
        {
        }
    }
}
