// Stand-in for Mono.Android (not served): Java.Lang.NoSuchFieldError, a field JNI did not find.
namespace Java.Lang
{
    public class NoSuchFieldError : Throwable
    {
        public NoSuchFieldError(string message) : base(message)
        {
        }
    }
}
