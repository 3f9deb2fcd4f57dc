/*
 * Describes one saved favorite: the selected program, its location, volumes, gain and several
 * sound-processing values stored as strings. Identity and settings are compared separately. Equals
 * and GetHashCode use only Id, while IsSameAs compares the sound settings and ignores Id, name,
 * location and device volumes.
 */
using System;



namespace Gandalf.Favorites
{
    public class Favorite
    {
        public int Id { get; set; }
        public string FriendlyName { get; set; }
        public uint ProgramIndex { get; set; }
        public uint ProgramEnvironmentId { get; set; }
        public bool IsSelected { get; set; }
        public bool IsSelecting { get; set; }

        public string Address1 { get; set; }
        public string Address2 { get; set; }

        public bool LocationEnabled { get; set; }
        public Classes.MapState MapState { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public DateTime Created { get; set; }

        public Model.Volume DeviceVolumeLeft { get; set; }
        public Model.Volume DeviceVolumeRight { get; set; }
        public Model.Volume MicrophoneVolumeLeft { get; set; }
        public Model.Volume MicrophoneVolumeRight { get; set; }

        public string ActiveSmartButtonKey { get; set; }

        public Model.GainInfo GainInfoLeft { get; set; }
        public Model.GainInfo GainInfoRight { get; set; }
        public string NoiseValue { get; set; }
        public string WindValue { get; set; }
        public string SpeechValue { get; set; }
        public string BeamwidthValue { get; set; }
        public string BandsplitValue { get; set; }
        public string LowpassCutoffFrequency { get; set; }
        public string HighpassCutoffFrequency { get; set; }

        public string AmplitudeModulation { get; set; }

        public string NatucyveZosUnified { get; set; }

        public bool IsDemo { get; set; }
        /// <summary>
        /// A position of exactly 0,0 counts as no position, because both coordinates must differ
        /// from zero by more than double.Epsilon.
        /// </summary>
        public bool HasPosition
        {
            get
            {
                return Math.Abs(Latitude) > double.Epsilon || Math.Abs(Longitude) > double.Epsilon;
            }
        }

        public bool EqualsPosition(Favorite other)
        {
            return Math.Abs(Latitude - other.Latitude) > double.Epsilon || Math.Abs(Longitude - other.Longitude) > double.Epsilon;
        }

        /// <summary>
        /// Compares only microphone volumes, gain and the string-valued processing settings. Two
        /// favorites with different names, locations, device volumes or ids can still match. The
        /// strings compare by value; Volume and GainInfo use whatever == their types define.
        /// </summary>
        public bool IsSameAs(Favorite favorite)
        {
            return MicrophoneVolumeLeft == favorite.MicrophoneVolumeLeft
                   && MicrophoneVolumeRight == favorite.MicrophoneVolumeRight
                   && GainInfoLeft == favorite.GainInfoLeft
                   && GainInfoRight == favorite.GainInfoRight
                   && NoiseValue == favorite.NoiseValue
                   && WindValue == favorite.WindValue
                   && SpeechValue == favorite.SpeechValue
                   && BeamwidthValue == favorite.BeamwidthValue
                   && BandsplitValue == favorite.BandsplitValue
                   && LowpassCutoffFrequency == favorite.LowpassCutoffFrequency
                   && HighpassCutoffFrequency == favorite.HighpassCutoffFrequency
                   && AmplitudeModulation == favorite.AmplitudeModulation
                   && NatucyveZosUnified == favorite.NatucyveZosUnified;
        }

        public override bool Equals(object obj)
        {
            if (obj == null) return false;
            if (ReferenceEquals(this, obj)) return true;
            // Requires the exact Favorite type, so an instance of a derived type never equals a
            // Favorite even with the same Id.
            if (obj.GetType() != typeof(Favorite)) return false;
            return Id == ((Favorite)obj).Id;
        }
        public override int GetHashCode()
        {
            // Matches Equals, which depends only on Id, so changing Id on an object already held
            // in a hash set or dictionary key will lose it.
            return Id;
        }
    }
}
