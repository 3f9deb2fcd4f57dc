/*
 * Reports volume changes and the switching of split volume, each tagged with environment, program,
 * volume type, favourite flag and source; both methods forward their parameters in declared order
 * with the running method to the inherited Send.
 */
using System.Reflection;
using CyveZo.App.Tracking.Events;

namespace CyveZo.App.Tracking.Gandalf.Events
{
    /// <summary>
    /// Volume changes and volume split, with the program they happened in.
    /// </summary>
    public interface IVolumeEvent : ITrackingEvent
    {
        /// <summary>
        /// Old and new volume travel together, so a step from 5 to 6 sends both 5 and 6 rather than
        /// a difference of 1.
        /// </summary>
        void VolumeChanged(string side, int oldVolume, int newVolume, uint environmentId, int programIndex, string volumeType, bool isInFavorite, string source);
        void Split(bool isSplit, uint environmentId, int programIndex, string volumeType, bool isInFavorite, string source);
    }

    public class VolumeEvent : GandalfEvent, IVolumeEvent
    {
        public VolumeEvent(IEventTracker eventTracker)
            : base(eventTracker)
        {
        }

        public void VolumeChanged(string side, int oldVolume, int newVolume, uint environmentId, int programIndex, string volumeType, bool isInFavorite, string source)
            => Send(MethodBase.GetCurrentMethod(), side, oldVolume, newVolume, environmentId, programIndex, volumeType, isInFavorite, source);

        public void Split(bool isSplit, uint environmentId, int programIndex, string volumeType, bool isInFavorite, string source)
            => Send(MethodBase.GetCurrentMethod(), isSplit, environmentId, programIndex, volumeType, isInFavorite, source);
    }
}
