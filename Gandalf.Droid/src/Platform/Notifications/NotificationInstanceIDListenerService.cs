/*
 * Whenever Firebase refreshes the instance ID token, schedules a registration job so the new token
 * is stored and sent to the cloud.
 */
using Android.App;

using Firebase.Iid;

namespace Gandalf.Droid.Platform.Notifications
{
    [Service(Exported = false), IntentFilter(new[] { "com.google.firebase.INSTANCE_ID_EVENT" })]
    public class NotificationInstanceIDListenerService : FirebaseInstanceIdService
    {
        public override void OnTokenRefresh()
        {
            RegistrationScheduler.EnqueueRegistration(ApplicationContext);
        }
    }
}
