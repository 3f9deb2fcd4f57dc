// Stand-in for Mono.Android (not served): Java.Lang.NoSuchFieldException, thrown by reflection.
namespace Java.Lang
{
    public class NoSuchFieldException : Exception
    {
        public NoSuchFieldException(string message) : base(message)
        {
        }
    }
}
