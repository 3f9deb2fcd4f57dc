// Stand-in for Mono.Android (not served): Java.Lang.ClassNotFoundException.
namespace Java.Lang
{
    public class ClassNotFoundException : Exception
    {
        public ClassNotFoundException(string message) : base(message)
        {
        }
    }
}
