// Stand-in for Mono.Android (not served): Java.Lang.Number, a boxed Java number.
namespace Java.Lang
{
    public abstract class Number : Object
    {
        public abstract double DoubleValue();

        public float FloatValue() => (float)DoubleValue();

        public int IntValue() => (int)DoubleValue();

        public long LongValue() => (long)DoubleValue();
    }
}
