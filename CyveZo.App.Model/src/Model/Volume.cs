/*
 * Holds a hearing-system volume as a byte level plus a mute flag. Factory methods give the default
 * level and an undefined marker, which IsUndefined tests against. Equality, the operators and the
 * hash all compare both fields.
 */
namespace Model
{
    /// <summary>
    /// Volume level with mute state. Equality compares both fields.
    /// </summary>
    public struct Volume
    {
        public byte CurrentVolume { get; set; }
        public bool Muted         { get; set; }

        #region Functions

        /// <summary>
        /// There is no range check, so any byte from 0 to 255 is stored as given, unlike RSSIInfo,
        /// which clamps.
        /// </summary>
        public Volume(byte volume, bool isMuted)
        {
            CurrentVolume   = volume;
            Muted           = isMuted;
        }

        public static Volume Default()
        {
            // Starts at level 170, unmuted.
            return new Volume(HearingGlobals.DefaultAttenuation, false);
        }

        /// <summary>
        /// The marker is an ordinary value, so a genuine unmuted level of 0 reads as undefined.
        /// </summary>
        public static Volume Undefined()
        {
            return new Volume(0, false);
        }

        /// <summary>
        /// Volume 0 unmuted counts as undefined, and so does default(Volume); muted at 0 does not.
        /// </summary>
        public bool IsUndefined()
        {
            return this == Undefined();
        }

        public override string ToString()
        {
            return string.Format("(CurrentVolume={0}, Muted={1})", CurrentVolume, Muted);
        }

        #endregion

        #region Compare
        public bool Equals(Volume other)
        {
            return (this == other);
        }

        public override bool Equals(object obj)
        {
            return (obj is Volume) && (this == (Volume)obj);
        }

        public static bool operator ==(Volume x, Volume y)
        {
            return
                x.CurrentVolume == y.CurrentVolume &&
                x.Muted == y.Muted;
        }

        public static bool operator !=(Volume x, Volume y)
        {
            return !(x == y);
        }

        /// <summary>
        /// Hashes the same two fields that == compares, so equal volumes hash alike.
        /// </summary>
        public override int GetHashCode()
        {
            return new { CurrentVolume, Muted }.GetHashCode();
        }

        #endregion
    }
}
