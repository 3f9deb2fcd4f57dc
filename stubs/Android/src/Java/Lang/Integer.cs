// Stand-in for Mono.Android (not served): Java.Lang.Integer, a boxed int and the int class for reflection.
namespace Java.Lang
{
    public sealed class Integer : Number
    {
        private readonly int _value;

        public Integer(int value)
        {
            _value = value;
        }

        public static Class Type => Class.FromType(typeof(int));

        public override double DoubleValue() => _value;

        public override bool Equals(object obj) => obj is Integer other && other._value == _value;

        public override int GetHashCode() => _value;

        public override string ToString() => _value.ToString(System.Globalization.CultureInfo.InvariantCulture);
    }
}
