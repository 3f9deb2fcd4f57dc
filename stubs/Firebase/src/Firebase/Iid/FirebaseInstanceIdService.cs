// Stand-in for Xamarin.Firebase.Iid (not served): FirebaseInstanceIdService, told when the token changes.
namespace Firebase.Iid
{
    public class FirebaseInstanceIdService : Android.App.Service
    {
        public virtual void OnTokenRefresh()
        {
        }
    }
}
