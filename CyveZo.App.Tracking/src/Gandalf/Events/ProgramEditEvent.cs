/*
 * Records an edit of a program, identified by its environment and program index, and forwards all
 * seven values unchanged to the inherited Send along with the running method.
 */
using System.Reflection;
using CyveZo.App.Tracking.Events;

namespace CyveZo.App.Tracking.Gandalf.Events
{
    /// <summary>
    /// Only these two kinds of edit can be reported through Edited.
    /// </summary>
    public enum ProgramEditAction
    {
        Back,
        Rename,
    }

    public interface IProgramEditEvent : ITrackingEvent
    {
        void Edited(uint environmentId, uint programIndex, bool isInFavorite, ProgramEditAction action, string name, string oldName, string source);
    }

    public class ProgramEditEvent : GandalfEvent, IProgramEditEvent
    {
        public ProgramEditEvent(IEventTracker eventTracker)
            : base(eventTracker)
        {
        }

        public void Edited(uint environmentId, uint programIndex, bool isInFavorite, ProgramEditAction action, string name, string oldName, string source)
            => Send(MethodBase.GetCurrentMethod(), environmentId, programIndex, isInFavorite, action, name, oldName, source);
    }
}
