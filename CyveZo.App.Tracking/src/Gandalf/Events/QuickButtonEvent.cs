/*
 * Reports that a quick button was selected, with the environment and program it belongs to, its
 * id, its state and the source; Selected forwards these as they are, with the running method, to
 * the inherited Send.
 */
using System.Reflection;
using CyveZo.App.Tracking.Events;

namespace CyveZo.App.Tracking.Gandalf.Events
{
    public interface IQuickButtonEvent : ITrackingEvent
    {
        void Selected(int environmentId, int programIndex, string quickButtonId, string state, string source);
    }

    public class QuickButtonEvent : GandalfEvent, IQuickButtonEvent
    {
        public QuickButtonEvent(IEventTracker eventTracker)
            : base(eventTracker)
        {
        }

        public void Selected(int environmentId, int programIndex, string quickButtonId, string state, string source)
            => Send(MethodBase.GetCurrentMethod(), environmentId, programIndex, quickButtonId, state, source);
    }
}
