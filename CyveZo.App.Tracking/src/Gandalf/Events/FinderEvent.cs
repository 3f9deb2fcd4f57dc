/*
 * Sends the decision text as "Finder.FindMyHearingAidsDecision"; a null decision becomes an empty
 * string through Send's conversion.
 */
using System.Reflection;
using CyveZo.App.Tracking.Events;

namespace CyveZo.App.Tracking.Gandalf.Events
{
    public interface IFinderEvent : ITrackingEvent
    {
        void FindMyHearingAidsDecision(string decision);
    }

    public class FinderEvent : GandalfEvent, IFinderEvent
    {
        public FinderEvent(IEventTracker eventTracker)
            : base(eventTracker)
        {
        }

        public void FindMyHearingAidsDecision(string decision)
            => Send(MethodBase.GetCurrentMethod(), decision);
    }
}
