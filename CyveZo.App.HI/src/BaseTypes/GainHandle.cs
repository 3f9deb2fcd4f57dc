/*
 * Holds one signed soft/loud offset pair with value semantics: two handles with the same offsets
 * compare equal and hash alike, which GainInfoBLE relies on when comparing its handle arrays
 * element by element.
 */
namespace BLE.HI.BaseTypes
{
    /// <summary>
    /// Gain offsets at one frequency handle, for soft and for loud sounds.
    /// </summary>
    public class GainHandle
    {
        public GainHandle(sbyte softOffset, sbyte loudOffset)
        {
            SoftOffset = softOffset;
            LoudOffset = loudOffset;
        }

        public sbyte SoftOffset { get; set; }

        public sbyte LoudOffset { get; set; }

        /// <summary>
        /// A handle with no offset.
        /// </summary>
        public static GainHandle Default() => new GainHandle(0, 0);

        /// <summary>
        /// Each slot gets its own instance, so changing one handle leaves the others at zero; a
        /// count of 0 gives an empty array.
        /// </summary>
        public static GainHandle[] DefaultGainHandles(byte nbOfGainHandles)
        {
            var handles = new GainHandle[nbOfGainHandles];
            for (int i = 0; i < handles.Length; i++)
            {
                handles[i] = Default();
            }
            return handles;
        }

        public override bool Equals(object obj) => obj is GainHandle other && SoftOffset == other.SoftOffset && LoudOffset == other.LoudOffset;

        /// <summary>
        /// Hashes the same two fields Equals compares; both are settable, so a handle changed while
        /// in a hash set is no longer found.
        /// </summary>
        public override int GetHashCode() => (SoftOffset, LoudOffset).GetHashCode();

        public static bool operator ==(GainHandle lhs, GainHandle rhs) => lhs is null ? rhs is null : lhs.Equals(rhs);

        public static bool operator !=(GainHandle lhs, GainHandle rhs) => !(lhs == rhs);

        public override string ToString() => $"({SoftOffset}, {LoudOffset})";
    }
}
