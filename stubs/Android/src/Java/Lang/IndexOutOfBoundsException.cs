// Stand-in for Mono.Android (not served): Java.Lang.IndexOutOfBoundsException.
namespace Java.Lang
{
    public class IndexOutOfBoundsException : RuntimeException
    {
        public IndexOutOfBoundsException(string message) : base(message)
        {
        }
    }
}
