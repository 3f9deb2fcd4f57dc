// Stand-in for Mono.Android (not served): Java.Lang.IllegalArgumentException, a bad argument.
namespace Java.Lang
{
    public class IllegalArgumentException : RuntimeException
    {
        public IllegalArgumentException(string message) : base(message)
        {
        }
    }
}
