/*
 * Turns each change reported from the watch into one call of the inherited Send, passing the
 * running method and the method's arguments in declared order. Unlike the event classes, it is
 * built on an INativeTracker rather than an IEventTracker, and TrackerExtensions has no accessor
 * for it.
 */
using System.Reflection;
using CyveZo.App.Tracking.Gandalf.Events;

namespace CyveZo.App.Tracking.Gandalf
{
    /// <summary>
    /// Sends each watch change as an event of its own, like the app's other events.
    /// </summary>
    public class WatchTracker : GandalfEvent, IWatchTracker
    {
        /// <summary>
        /// The native tracker goes straight to the GandalfEvent constructor; no field of this class
        /// keeps it.
        /// </summary>
        public WatchTracker(INativeTracker nativeTracker)
            : base(nativeTracker)
        {
        }

        /// <summary>
        /// Because Send is given MethodBase.GetCurrentMethod(), renaming a method here changes what
        /// Send receives. A new parameter must also be added to the Send call, or it is silently
        /// left out.
        /// </summary>
        public void ProgramChanged(int programIndex, uint environmentId, bool isInFavorite)
            => Send(MethodBase.GetCurrentMethod(), programIndex, environmentId, isInFavorite);

        /// <summary>
        /// Microphone and streamer volume send both old and new values, e.g. a step from 3 to 5
        /// passes 3 and 5.
        /// </summary>
        public void MicrophoneVolume(int oldVolume, int newVolume, uint environmentId, int programIndex, string volumeType, bool isInFavorite)
            => Send(MethodBase.GetCurrentMethod(), oldVolume, newVolume, environmentId, programIndex, volumeType, isInFavorite);

        public void MicrophoneMute(bool muted, uint programIndex, int environmentId, bool isInFavorite)
            => Send(MethodBase.GetCurrentMethod(), muted, programIndex, environmentId, isInFavorite);

        public void StreamerVolume(int oldVolume, int newVolume, uint environmentId, int programIndex, string deviceType, bool isInFavorite)
            => Send(MethodBase.GetCurrentMethod(), oldVolume, newVolume, environmentId, programIndex, deviceType, isInFavorite);

        public void StreamerMute(bool muted, uint programIndex, int environmentId, string deviceType, bool isInFavorite)
            => Send(MethodBase.GetCurrentMethod(), muted, programIndex, environmentId, deviceType, isInFavorite);

        public void Bass(int oldLeft, int newLeft, int oldRight, int newRight, uint environmentId, uint programIndex, bool isInFavorite)
            => Send(MethodBase.GetCurrentMethod(), oldLeft, newLeft, oldRight, newRight, environmentId, programIndex, isInFavorite);

        public void Treble(int oldLeft, int newLeft, int oldRight, int newRight, uint environmentId, uint programIndex, bool isInFavorite)
            => Send(MethodBase.GetCurrentMethod(), oldLeft, newLeft, oldRight, newRight, environmentId, programIndex, isInFavorite);

        public void Speech(string value, uint environmentId, uint programIndex, bool isInFavorite)
            => Send(MethodBase.GetCurrentMethod(), value, environmentId, programIndex, isInFavorite);

        public void Noise(string value, uint environmentId, uint programIndex, bool isInFavorite)
            => Send(MethodBase.GetCurrentMethod(), value, environmentId, programIndex, isInFavorite);

        public void Wind(string value, uint environmentId, uint programIndex, bool isInFavorite)
            => Send(MethodBase.GetCurrentMethod(), value, environmentId, programIndex, isInFavorite);

        /// <summary>
        /// Only the selected flag is sent here, with no state string or source.
        /// </summary>
        public void QuickButton(int environmentId, int programIndex, string quickButtonId, bool selected)
            => Send(MethodBase.GetCurrentMethod(), environmentId, programIndex, quickButtonId, selected);
    }
}
