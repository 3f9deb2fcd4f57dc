/*
 * Sends "Mute.VolumeMuted" with seven entries. Here side is a plain string, unlike the Side enum
 * in ChargingEvent, so its text is whatever the caller passes.
 */
using System.Reflection;
using CyveZo.App.Tracking.Events;

namespace CyveZo.App.Tracking.Gandalf.Events
{
    public interface IMuteEvent : ITrackingEvent
    {
        void VolumeMuted(string side, bool muted, uint environmentId, int programIndex, bool isInFavorite, string volumeType, string source);
    }

    public class MuteEvent : GandalfEvent, IMuteEvent
    {
        public MuteEvent(IEventTracker eventTracker)
            : base(eventTracker)
        {
        }

        /// <summary>
        /// programIndex is signed while environmentId is unsigned; both are written as decimal
        /// text.
        /// </summary>
        public void VolumeMuted(string side, bool muted, uint environmentId, int programIndex, bool isInFavorite, string volumeType, string source)
            => Send(MethodBase.GetCurrentMethod(), side, muted, environmentId, programIndex, isInFavorite, volumeType, source);
    }
}
