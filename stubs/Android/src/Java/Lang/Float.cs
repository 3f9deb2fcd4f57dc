// Stand-in for Mono.Android (not served): Java.Lang.Float, a boxed float.
namespace Java.Lang
{
    public sealed class Float : Number
    {
        private readonly float _value;

        public Float(float value)
        {
            _value = value;
        }

        public override double DoubleValue() => _value;

        public override bool Equals(object obj) => obj is Float other && other._value.Equals(_value);

        public override int GetHashCode() => _value.GetHashCode();

        /// <summary>
        /// Whole values print without ".0", where Java's Float gives "1.0" for 1.
        /// </summary>
        public override string ToString() => _value.ToString(System.Globalization.CultureInfo.InvariantCulture);
    }
}
