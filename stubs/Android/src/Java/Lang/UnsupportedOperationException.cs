// Stand-in for Mono.Android (not served): Java.Lang.UnsupportedOperationException.
namespace Java.Lang
{
    public class UnsupportedOperationException : RuntimeException
    {
        public UnsupportedOperationException(string message) : base(message)
        {
        }
    }
}
