// Stand-in for Mono.Android (not served): Java.Lang.Boolean, the boolean class for reflection.
namespace Java.Lang
{
    public sealed class Boolean : Object
    {
        public static Class Type => Class.FromType(typeof(bool));
    }
}
