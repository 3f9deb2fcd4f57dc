// Stand-in for Mono.Android (not served): Java.Lang.Integer, the int class for reflection.
namespace Java.Lang
{
    public sealed class Integer : Object
    {
        public static Class Type => Class.FromType(typeof(int));
    }
}
