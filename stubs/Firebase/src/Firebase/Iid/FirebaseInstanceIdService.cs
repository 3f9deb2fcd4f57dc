// Stand-in for Xamarin.Firebase.Iid (not served): FirebaseInstanceIdService, told when the token changes.
namespace Firebase.Iid
{
    public class FirebaseInstanceIdService : Android.App.Service
    {
        /// <summary>
        /// The service is started, not bound: no binder.
        /// </summary>
        public override Android.OS.IBinder OnBind(Android.Content.Intent intent) => null;

        public virtual void OnTokenRefresh()
        {
        }
    }
}
