/*
 * Reports the outcome of a firmware update at the screen where it ended; FirmwareUpdateInstalled
 * hands screen, result and failReason, in that order and as given, with the running method to the
 * inherited Send.
 */
using System.Reflection;
using CyveZo.App.Tracking.Events;

namespace CyveZo.App.Tracking.Gandalf.Events
{
    /// <summary>
    /// End of a remote firmware update flow.
    /// </summary>
    public interface IRFUEvent : ITrackingEvent
    {
        void FirmwareUpdateInstalled(string screen, string result, string failReason);
    }

    public class RFUEvent : GandalfEvent, IRFUEvent
    {
        public RFUEvent(IEventTracker eventTracker)
            : base(eventTracker)
        {
        }

        public void FirmwareUpdateInstalled(string screen, string result, string failReason)
            => Send(MethodBase.GetCurrentMethod(), screen, result, failReason);
    }
}
