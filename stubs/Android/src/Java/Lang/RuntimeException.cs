// Stand-in for Mono.Android (not served): Java.Lang.RuntimeException.
namespace Java.Lang
{
    public class RuntimeException : Exception
    {
        public RuntimeException(string message) : base(message)
        {
        }
    }
}
