/*
 * Sends "MobileDeviceSupportsStreaming.DeviceSupported" with five text entries describing the
 * phone. The group is the class name without its Event suffix, so renaming the class renames the
 * event.
 */
using System.Reflection;
using CyveZo.App.Tracking.Events;

namespace CyveZo.App.Tracking.Gandalf.Events
{
    /// <summary>
    /// The phone that streams to the instruments directly, named by maker, model and build.
    /// </summary>
    public interface IMobileDeviceSupportsStreamingEvent : ITrackingEvent
    {
        void DeviceSupported(string manufacturer, string model, string hardware, string buildId, string osVersion);
    }

    public class MobileDeviceSupportsStreamingEvent : GandalfEvent, IMobileDeviceSupportsStreamingEvent
    {
        public MobileDeviceSupportsStreamingEvent(IEventTracker eventTracker)
            : base(eventTracker)
        {
        }

        /// <summary>
        /// A null string arrives as an empty entry rather than a missing one.
        /// </summary>
        public void DeviceSupported(string manufacturer, string model, string hardware, string buildId, string osVersion)
            => Send(MethodBase.GetCurrentMethod(), manufacturer, model, hardware, buildId, osVersion);
    }
}
