// Stand-in for Mono.Android (not served): Android.Util.AndroidException, the base of the platform's checked exceptions.
namespace Android.Util
{
    public class AndroidException : Java.Lang.Exception
    {
        public AndroidException(string message) : base(message)
        {
        }
    }
}
