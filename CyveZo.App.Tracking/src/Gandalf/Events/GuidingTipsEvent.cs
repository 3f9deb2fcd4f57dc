/*
 * Sends two events from one class, "GuidingTips.GuidingTips" and "GuidingTips.ReceiveOnBoarding",
 * each named after the method that calls Send.
 */
using System.Reflection;
using CyveZo.App.Tracking.Events;

namespace CyveZo.App.Tracking.Gandalf.Events
{
    /// <summary>
    /// Guiding tips switched on or off, and the onboarding offer answered.
    /// </summary>
    public interface IGuidingTipsEvent : ITrackingEvent
    {
        void GuidingTips(string source, string state);
        void ReceiveOnBoarding(bool accepted);
    }

    public class GuidingTipsEvent : GandalfEvent, IGuidingTipsEvent
    {
        public GuidingTipsEvent(IEventTracker eventTracker)
            : base(eventTracker)
        {
        }

        public void GuidingTips(string source, string state)
            => Send(MethodBase.GetCurrentMethod(), source, state);

        /// <summary>
        /// The entry accepted is written as True or False.
        /// </summary>
        public void ReceiveOnBoarding(bool accepted)
            => Send(MethodBase.GetCurrentMethod(), accepted);
    }
}
