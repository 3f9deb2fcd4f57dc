// Stand-in for Mono.Android (not served): Java.Util.UUID, a 128-bit identifier.
using System;

namespace Java.Util
{
    public sealed class UUID : Lang.Object
    {
        private readonly Guid _value;

        private UUID(Guid value)
        {
            _value = value;
        }

        public static UUID FromString(string name) => new UUID(Guid.Parse(name));

        /// <summary>
        /// Java's form: lower-case hex digits in 8-4-4-4-12 groups.
        /// </summary>
        public override string ToString() => _value.ToString("D");

        public override bool Equals(object obj) => obj is UUID other && other._value == _value;

        public override int GetHashCode() => _value.GetHashCode();
    }
}
