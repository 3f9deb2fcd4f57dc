// Stand-in for Xamarin.Firebase.Iid (not served): FirebaseInstanceId, the app install's push token.
using System;

namespace Firebase.Iid
{
    /// <summary>
    /// The token names this install for push messages; it is made once per process.
    /// </summary>
    public sealed class FirebaseInstanceId : Java.Lang.Object
    {
        private FirebaseInstanceId()
        {
        }

        public static FirebaseInstanceId Instance { get; } = new FirebaseInstanceId();

        public string Token { get; } = Guid.NewGuid().ToString("N");
    }
}
