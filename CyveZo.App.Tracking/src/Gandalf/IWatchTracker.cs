/*
 * Declares one method per kind of change that WatchTracker reports, each carrying the program's
 * environment, index and favourite flag where they apply.
 */
namespace CyveZo.App.Tracking.Gandalf
{
    /// <summary>
    /// Changes made on the watch and applied to the hearing instruments.
    /// </summary>
    public interface IWatchTracker
    {
        void ProgramChanged(int programIndex, uint environmentId, bool isInFavorite);
        void MicrophoneVolume(int oldVolume, int newVolume, uint environmentId, int programIndex, string volumeType, bool isInFavorite);
        void MicrophoneMute(bool muted, uint programIndex, int environmentId, bool isInFavorite);
        void StreamerVolume(int oldVolume, int newVolume, uint environmentId, int programIndex, string deviceType, bool isInFavorite);
        void StreamerMute(bool muted, uint programIndex, int environmentId, string deviceType, bool isInFavorite);
        /// <summary>
        /// Bass and Treble take old and new values for the left and right side separately, e.g. a
        /// left-only change from 1 to 2 passes oldLeft 1, newLeft 2 and equal right values.
        /// </summary>
        void Bass(int oldLeft, int newLeft, int oldRight, int newRight, uint environmentId, uint programIndex, bool isInFavorite);
        void Treble(int oldLeft, int newLeft, int oldRight, int newRight, uint environmentId, uint programIndex, bool isInFavorite);
        void Speech(string value, uint environmentId, uint programIndex, bool isInFavorite);
        void Noise(string value, uint environmentId, uint programIndex, bool isInFavorite);
        void Wind(string value, uint environmentId, uint programIndex, bool isInFavorite);
        /// <summary>
        /// QuickButton takes a selected flag, where IQuickButtonEvent.Selected takes a state
        /// string.
        /// </summary>
        void QuickButton(int environmentId, int programIndex, string quickButtonId, bool selected);
    }
}
