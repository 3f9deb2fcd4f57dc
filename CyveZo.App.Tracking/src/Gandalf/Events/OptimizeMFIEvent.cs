/*
 * Reports the new state of the OptimizeMFI setting as one boolean, handed with the running method
 * to the inherited Send.
 */
using System.Reflection;
using CyveZo.App.Tracking.Events;

namespace CyveZo.App.Tracking.Gandalf.Events
{
    public interface IOptimizeMFIEvent : ITrackingEvent
    {
        void OptimizeMFIChanged(bool enabled);
    }

    public class OptimizeMFIEvent : GandalfEvent, IOptimizeMFIEvent
    {
        public OptimizeMFIEvent(IEventTracker eventTracker)
            : base(eventTracker)
        {
        }

        /// <summary>
        /// Only the boolean is passed on; the previous state is not sent.
        /// </summary>
        public void OptimizeMFIChanged(bool enabled)
            => Send(MethodBase.GetCurrentMethod(), enabled);
    }
}
