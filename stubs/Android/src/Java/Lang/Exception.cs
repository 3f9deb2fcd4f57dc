// Stand-in for Mono.Android (not served): Java.Lang.Exception.
namespace Java.Lang
{
    public class Exception : Throwable
    {
        public Exception(string message) : base(message)
        {
        }
    }
}
