/*
 * Sends "MixIn.StatusChanged" with entries environmentId, programIndex, isInCall and
 * isMixInActive; the ids are unsigned numbers and the flags are written as True or False.
 */
using System.Reflection;
using CyveZo.App.Tracking.Events;

namespace CyveZo.App.Tracking.Gandalf.Events
{
    /// <summary>
    /// Mix-in switched on or off on any instrument.
    /// </summary>
    public interface IMixInEvent : ITrackingEvent
    {
        void StatusChanged(uint environmentId, uint programIndex, bool isInCall, bool isMixInActive);
    }

    public class MixInEvent : GandalfEvent, IMixInEvent
    {
        public MixInEvent(IEventTracker eventTracker)
            : base(eventTracker)
        {
        }

        /// <summary>
        /// Values are passed in parameter order so each one lands under its own key.
        /// </summary>
        public void StatusChanged(uint environmentId, uint programIndex, bool isInCall, bool isMixInActive)
            => Send(MethodBase.GetCurrentMethod(), environmentId, programIndex, isInCall, isMixInActive);
    }
}
