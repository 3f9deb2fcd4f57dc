/*
 * Reports how a fine tuning installation or a fitting request ended; each of the two methods
 * forwards its own arguments in parameter order to the inherited Send, along with its own
 * MethodBase.
 */
using System.Reflection;
using CyveZo.App.Tracking.Events;

namespace CyveZo.App.Tracking.Gandalf.Events
{
    /// <summary>
    /// End of a remote fine tuning installation or of a fitting request flow.
    /// </summary>
    public interface IRSREvent : ITrackingEvent
    {
        void FineTuningInstalled(string action, string screen, string result, string failReason);
        void FittingRequestFinished(string result, string screen, string detail = null);
    }

    public class RSREvent : GandalfEvent, IRSREvent
    {
        public RSREvent(IEventTracker eventTracker)
            : base(eventTracker)
        {
        }

        public void FineTuningInstalled(string action, string screen, string result, string failReason)
            => Send(MethodBase.GetCurrentMethod(), action, screen, result, failReason);

        /// <summary>
        /// A caller that omits detail sends null in its place.
        /// </summary>
        public void FittingRequestFinished(string result, string screen, string detail = null)
            => Send(MethodBase.GetCurrentMethod(), result, screen, detail);
    }
}
