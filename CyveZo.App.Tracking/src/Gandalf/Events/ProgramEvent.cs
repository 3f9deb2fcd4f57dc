/*
 * Reports a program selection: the index, its environment, the selection source, the favourite
 * flag and the device, passed in that order with the running method to the inherited Send.
 */
using System.Reflection;
using CyveZo.App.Tracking.Events;

namespace CyveZo.App.Tracking.Gandalf.Events
{
    /// <summary>
    /// A program selected, with where it was selected from.
    /// </summary>
    public interface IProgramEvent : ITrackingEvent
    {
        /// <summary>
        /// source and device are free strings; neither is checked before it is passed on.
        /// </summary>
        void ChangedProgram(int programIndex, uint environmentId, string source, bool isInFavorite, string device);
    }

    public class ProgramEvent : GandalfEvent, IProgramEvent
    {
        public ProgramEvent(IEventTracker eventTracker)
            : base(eventTracker)
        {
        }

        public void ChangedProgram(int programIndex, uint environmentId, string source, bool isInFavorite, string device)
            => Send(MethodBase.GetCurrentMethod(), programIndex, environmentId, source, isInFavorite, device);
    }
}
