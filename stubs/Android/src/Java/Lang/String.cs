// Stand-in for Mono.Android (not served): Java.Lang.String, a boxed string.
namespace Java.Lang
{
    public sealed class String : Object, ICharSequence
    {
        private readonly string _value;

        public String(string value)
        {
            _value = value;
        }

        public int Length() => _value.Length;

        public override bool Equals(object obj) => obj is String other && other._value == _value;

        /// <summary>
        /// Uses .NET's string hash, which can differ from run to run, unlike Java's String
        /// hashCode, which is fixed by the characters.
        /// </summary>
        public override int GetHashCode() => _value.GetHashCode();

        public override string ToString() => _value;
    }
}
