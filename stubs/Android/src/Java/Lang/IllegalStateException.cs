// Stand-in for Mono.Android (not served): Java.Lang.IllegalStateException, a call at the wrong time.
namespace Java.Lang
{
    public class IllegalStateException : RuntimeException
    {
        public IllegalStateException(string message) : base(message)
        {
        }
    }
}
