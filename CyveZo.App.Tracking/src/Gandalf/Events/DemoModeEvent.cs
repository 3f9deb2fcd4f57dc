/*
 * Records demo mode being switched on or off as the event "DemoMode.TransitionChanged", whose
 * single entry transition holds Activated or Deactivated.
 */
using System.Reflection;
using CyveZo.App.Tracking.Events;

namespace CyveZo.App.Tracking.Gandalf.Events
{
    public enum DemoModeTransition
    {
        Activated,
        Deactivated,
    }

    public interface IDemoModeEvent : ITrackingEvent
    {
        void TransitionChanged(DemoModeTransition transition);
    }

    public class DemoModeEvent : GandalfEvent, IDemoModeEvent
    {
        public DemoModeEvent(IEventTracker eventTracker)
            : base(eventTracker)
        {
        }

        public void TransitionChanged(DemoModeTransition transition)
            => Send(MethodBase.GetCurrentMethod(), transition);
    }
}
