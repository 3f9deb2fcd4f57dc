/*
 * Reports entering and leaving the terms and conditions: EnterFrom sends where the user came from
 * and Close sends the reason for closing, each as one string with the running method to the
 * inherited Send.
 */
using System.Reflection;
using CyveZo.App.Tracking.Events;

namespace CyveZo.App.Tracking.Gandalf.Events
{
    public interface ITermsAndConditionEvent : ITrackingEvent
    {
        void EnterFrom(string source);
        void Close(string reason);
    }

    public class TermsAndConditionEvent : GandalfEvent, ITermsAndConditionEvent
    {
        public TermsAndConditionEvent(IEventTracker eventTracker)
            : base(eventTracker)
        {
        }

        public void EnterFrom(string source)
            => Send(MethodBase.GetCurrentMethod(), source);

        public void Close(string reason)
            => Send(MethodBase.GetCurrentMethod(), reason);
    }
}
