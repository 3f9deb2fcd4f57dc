// Stand-in for Mono.Android (not served): Java.Lang.NoSuchMethodException, thrown by reflection.
namespace Java.Lang
{
    public class NoSuchMethodException : Exception
    {
        public NoSuchMethodException(string message) : base(message)
        {
        }
    }
}
