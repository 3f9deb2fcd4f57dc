/*
 * Converts favorites between the app model and the flat storage record in both directions.
 * ModelToDb splits each side's Volume into a muted flag and a current volume, and each side's
 * GainInfo into bass, middle and treble, taking IsDemo from the caller. DbToModel rebuilds those
 * values and starts the gain objects from the defaults of a given hearing instrument.
 * LocationEnabled is not stored and is recomputed from HasPosition on load.
 */
using Model;

namespace Gandalf.Favorites
{
    public static class FavoriteExtensions
    {
        /// <summary>
        /// Converts a <see cref="Favorite"/> instance into a <see cref="Favorite"/> DB instance
        /// </summary>
        /// <param name="favorite">The favorite model</param>
        /// <returns>The Favorite DB model</returns>
        public static FavoriteDb ModelToDb(this Favorite favorite, bool demoMode)
        {
            // A null favorite maps to null rather than throwing.
            if(favorite == null) return null;
            // IsDemo comes from the demoMode argument, not from favorite.IsDemo, so a favorite
            // saved in demo mode is tagged as demo whatever the model held. Volumes and gains
            // become per-side primitive columns, and DbToModel reverses exactly this split.
            return new FavoriteDb
            {
                Id = favorite.Id,
                FriendlyName = favorite.FriendlyName,
                Created = favorite.Created,
                ProgramIndex = favorite.ProgramIndex,
                ProgramEnvironmentId = favorite.ProgramEnvironmentId,
                IsSelected = favorite.IsSelected,
                IsDemo = demoMode,

                MutedDeviceLeft = favorite.DeviceVolumeLeft.Muted,
                MutedDeviceRight = favorite.DeviceVolumeRight.Muted,
                MutedHearingLeft = favorite.MicrophoneVolumeLeft.Muted,
                MutedHearingRight = favorite.MicrophoneVolumeRight.Muted,
                VolumeDeviceLeft = favorite.DeviceVolumeLeft.CurrentVolume,
                VolumeDeviceRight = favorite.DeviceVolumeRight.CurrentVolume,
                VolumeHearingLeft = favorite.MicrophoneVolumeLeft.CurrentVolume,
                VolumeHearingRight = favorite.MicrophoneVolumeRight.CurrentVolume,
                LeftBass = favorite.GainInfoLeft.Bass,
                RightBass = favorite.GainInfoRight.Bass,
                LeftTreble = favorite.GainInfoLeft.Treble,
                RightTreble = favorite.GainInfoRight.Treble,
                LeftMiddle = favorite.GainInfoLeft.Middle,
                RightMiddle = favorite.GainInfoRight.Middle,
                LowpassCutoffFrequency = favorite.LowpassCutoffFrequency,
                HighpassCutoffFrequency = favorite.HighpassCutoffFrequency,
                AmplitudeModulation = favorite.AmplitudeModulation,
                NatucyveZosUnified = favorite.NatucyveZosUnified,
                NoiseValue = favorite.NoiseValue,
                BeamwidthValue = favorite.BeamwidthValue,
                BandsplitValue = favorite.BandsplitValue,
                WindValue = favorite.WindValue,
                SpeechValue = favorite.SpeechValue,
                ActiveSmartButtonKey = favorite.ActiveSmartButtonKey,                                               
                Latitude = favorite.Latitude,
                Longitude = favorite.Longitude
            };
        }

        /// <summary>
        /// Converts a <see cref="FavoriteDb"/> object to a <see cref="Favorite "/>
        /// </summary>
        /// <param name="favoriteDb">The favorite DB model</param>
        /// <param name="hearingInstrument">The hearing instrument to get gain info structure</param>
        /// <returns>The Favorite model</returns>
        public static Favorite DbToModel(this FavoriteDb favoriteDb, IHearingInstrument hearingInstrument)
        {
            // Null maps to null; otherwise hearingInstrument must not be null, because its Info is
            // read for the gain defaults.
            if(favoriteDb == null) return null;

            // GainInfo.Default supplies every field the record does not store, and only Bass,
            // Middle and Treble are overwritten from the left columns.
            GainInfo chGainInfoLeft = GainInfo.Default(hearingInstrument.Info);
            chGainInfoLeft.Bass = favoriteDb.LeftBass;
            chGainInfoLeft.Middle = favoriteDb.LeftMiddle;
            chGainInfoLeft.Treble = favoriteDb.LeftTreble;

            // The right side starts from the same instrument's Info as the left, then takes the
            // right columns.
            GainInfo chGainInfoRight = GainInfo.Default(hearingInstrument.Info);
            chGainInfoRight.Bass = favoriteDb.RightBass;
            chGainInfoRight.Middle = favoriteDb.RightMiddle;
            chGainInfoRight.Treble = favoriteDb.RightTreble;

            // IsDemo is read back from the record here, unlike ModelToDb, which takes it from its
            // argument.
            var favorite = new Favorite
            {
                Id = favoriteDb.Id,
                FriendlyName = favoriteDb.FriendlyName,
                Created = favoriteDb.Created,
                ProgramIndex = favoriteDb.ProgramIndex,
                ProgramEnvironmentId = favoriteDb.ProgramEnvironmentId,
                IsSelected = favoriteDb.IsSelected,

                DeviceVolumeLeft = new Volume(favoriteDb.VolumeDeviceLeft, favoriteDb.MutedDeviceLeft),
                DeviceVolumeRight = new Volume(favoriteDb.VolumeDeviceRight, favoriteDb.MutedDeviceRight),
                MicrophoneVolumeLeft = new Volume(favoriteDb.VolumeHearingLeft, favoriteDb.MutedHearingLeft),
                MicrophoneVolumeRight = new Volume(favoriteDb.VolumeHearingRight, favoriteDb.MutedHearingRight),
                GainInfoLeft = chGainInfoLeft,
                GainInfoRight = chGainInfoRight,
                NoiseValue = favoriteDb.NoiseValue,
                BandsplitValue = favoriteDb.BandsplitValue,
                BeamwidthValue = favoriteDb.BeamwidthValue,
                WindValue = favoriteDb.WindValue,
                SpeechValue = favoriteDb.SpeechValue,
                LowpassCutoffFrequency = favoriteDb.LowpassCutoffFrequency,
                HighpassCutoffFrequency = favoriteDb.HighpassCutoffFrequency,
                AmplitudeModulation = favoriteDb.AmplitudeModulation,
                NatucyveZosUnified = favoriteDb.NatucyveZosUnified,
                ActiveSmartButtonKey = favoriteDb.ActiveSmartButtonKey,
                Latitude = favoriteDb.Latitude,
                Longitude = favoriteDb.Longitude,
                IsDemo = favoriteDb.IsDemo
            };

            // Location is enabled exactly when HasPosition is true for the loaded values, since
            // the flag itself is not persisted.
            favorite.LocationEnabled = favorite.HasPosition;

            return favorite;
        }
    }
}
