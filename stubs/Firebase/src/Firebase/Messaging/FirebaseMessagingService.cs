// Stand-in for Xamarin.Firebase.Messaging (not served): FirebaseMessagingService, receives push messages.
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;

namespace Firebase.Messaging
{
    /// <summary>
    /// The phone starts the service with a MESSAGING_EVENT intent for each message that arrives
    /// (its data as string extras, the sender as "from"); the message is handed to
    /// OnMessageReceived on a worker thread.
    /// </summary>
    public class FirebaseMessagingService : Android.App.Service
    {
        public const string MessagingEvent = "com.google.firebase.MESSAGING_EVENT";

        /// <summary>
        /// The service is started, not bound: no binder.
        /// </summary>
        public override Android.OS.IBinder OnBind(Android.Content.Intent intent) => null;

        public override StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
        {
            if (intent?.Action == MessagingEvent)
            {
                var extras = intent.Extras;
                var keys = extras?.KeySet().Where(k => k != "from").ToList() ?? new System.Collections.Generic.List<string>();
                var message = new RemoteMessage(extras?.GetString("from"), keys.ToDictionary(k => k, k => extras.GetString(k)));
                Task.Run(() => OnMessageReceived(message));
            }

            return StartCommandResult.NotSticky;
        }

        public virtual void OnMessageReceived(RemoteMessage message)
        {
        }
    }
}
