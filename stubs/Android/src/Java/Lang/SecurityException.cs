// Stand-in for Mono.Android (not served): Java.Lang.SecurityException, a call the caller may not make.
namespace Java.Lang
{
    public class SecurityException : RuntimeException
    {
        public SecurityException(string message) : base(message)
        {
        }
    }
}
