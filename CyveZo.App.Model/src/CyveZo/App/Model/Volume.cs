/*
 * Holds a volume byte with a mute flag and compares by both. Default() gives volume 170 unmuted,
 * and Undefined() marks a volume that is not yet known.
 */
namespace CyveZo.App.Model
{
    public struct Volume
    {
        private const byte DefaultCurrentVolume = 170;
        private const bool IsMutedDefault = false;

        /// <summary>
        /// Any byte from 0 to 255 is accepted without clamping.
        /// </summary>
        public byte CurrentVolume { get; set; }
        public bool Muted { get; set; }

        public Volume(byte volume, bool isMuted)
        {
            CurrentVolume = volume;
            Muted = isMuted;
        }

        public static Volume Default()
        {
            return new Volume(DefaultCurrentVolume, IsMutedDefault);
        }

        /// <summary>
        /// Volume 0 unmuted serves as the undefined marker, so a real unmuted volume of 0 and
        /// default(Volume) both test as undefined.
        /// </summary>
        public static Volume Undefined()
        {
            return new Volume(0, false);
        }

        public bool IsUndefined()
        {
            return this == Undefined();
        }

        public override string ToString()
        {
            return $"(CurrentVolume={CurrentVolume}, Muted={Muted})";
        }

        public bool Equals(Volume other)
        {
            return this == other;
        }

        public override bool Equals(object obj)
        {
            return obj is Volume && this == (Volume)obj;
        }

        public static bool operator ==(Volume x, Volume y)
        {
            return x.CurrentVolume == y.CurrentVolume && x.Muted == y.Muted;
        }

        public static bool operator !=(Volume x, Volume y)
        {
            return !(x == y);
        }

        /// <summary>
        /// Hashes the same two fields that == compares.
        /// </summary>
        public override int GetHashCode()
        {
            return (CurrentVolume, Muted).GetHashCode();
        }
    }
}
