using System;
using System.Globalization;

namespace CyveZo.XPlatform.RemoteCommunication.Contracts.Ble
{
    /// <summary>
    /// A Bluetooth UUID; the 16-bit short form ("180A") stands for the UUID it abbreviates on the
    /// Bluetooth base UUID.
    /// </summary>
    public struct Uuid : IEquatable<Uuid>
    {
        private const string BaseSuffix = "-0000-1000-8000-00805f9b34fb";

        public Uuid(Guid value)
        {
            Value = value;
        }

        public Guid Value { get; }

        /// <exception cref="FormatException">neither a 16-bit hex number nor a GUID</exception>
        public static Uuid Parse(string text)
        {
            if (text != null && text.Length == 4 && ushort.TryParse(text, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out _))
            {
                return new Uuid(Guid.Parse("0000" + text + BaseSuffix));
            }
            return new Uuid(Guid.Parse(text));
        }

        public bool Equals(Uuid other) => Value.Equals(other.Value);

        public override bool Equals(object obj) => obj is Uuid other && Equals(other);

        public override int GetHashCode() => Value.GetHashCode();

        public override string ToString() => Value.ToString();
    }
}
