/*
 * Holds favorite data as flat primitive fields. Compared with Favorite, each volume is split into
 * a mute flag and a byte level per side, gain becomes bass, middle and treble integers per side,
 * and an impulse noise value is added. The address, location flag and map state are absent.
 */
using System;

namespace Gandalf.Favorites
{
    public class FavoriteDb
    {
        public int Id { get; set; }
        public string FriendlyName { get; set; }
        public uint ProgramIndex { get; set; }
        public uint ProgramEnvironmentId { get; set; }
        public DateTime Created { get; set; }
        public bool IsSelected { get; set; }
        
        public bool MutedDeviceLeft { get; set; }
        public bool MutedDeviceRight { get; set; }
        public bool MutedHearingLeft { get; set; }
        public bool MutedHearingRight { get; set; }
        /// <summary>
        /// Byte levels limit each stored volume to 0 through 255.
        /// </summary>
        public byte VolumeDeviceLeft { get; set; }
        public byte VolumeDeviceRight { get; set; }
        public byte VolumeHearingLeft { get; set; }
        public byte VolumeHearingRight { get; set; }
        
        /// <summary>
        /// Per-side gain as three separate band integers, in place of the GainInfo objects used by
        /// Favorite.
        /// </summary>
        public int LeftBass { get; set; }
        public int LeftMiddle { get; set; }
        public int LeftTreble { get; set; }
        
        public int RightBass { get; set; }
        public int RightMiddle { get; set; }
        public int RightTreble { get; set; }

        public string ActiveSmartButtonKey { get; set; }
        public bool IsDemo { get; set; }

        public string NoiseValue { get; set; }
        public string WindValue { get; set; }
        public string BeamwidthValue { get; set; }
        public string BandsplitValue { get; set; }
        public string SpeechValue { get; set; }
        public string ImpulsNoiseValue { get; set; }
        public string LowpassCutoffFrequency { get; set; }
        public string HighpassCutoffFrequency { get; set; }

        public string AmplitudeModulation { get; set; }

        public string NatucyveZosUnified { get; set; }

        public double Latitude { get; set; }
        public double Longitude { get; set; }
    }
}
