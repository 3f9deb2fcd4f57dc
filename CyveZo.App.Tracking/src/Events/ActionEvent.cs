/*
 * Base for event classes; keeps the tracker that Tracker passes when creating them.
 */
namespace CyveZo.App.Tracking.Events
{
    public abstract class ActionEvent : ITrackingEvent
    {
        protected IEventTracker EventTracker { get; }
        protected ActionEvent(IEventTracker eventTracker)
        {
            EventTracker = eventTracker;
        }
    }
}
