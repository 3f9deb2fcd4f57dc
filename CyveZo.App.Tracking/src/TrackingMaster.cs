/*
 * ITracker returns event objects by interface type; IMultiTracker is a native tracker that can
 * also add and remove inner trackers.
 */
using System.Threading.Tasks;
using CyveZo.App.Tracking.Events;

namespace CyveZo.App.Tracking
{
    public interface ITracker
    {
        TEvent GetEvent<TEvent>()
            where TEvent : ITrackingEvent;
    }

    public interface IMultiTracker : INativeTracker
    {
        Task AddNativeTrackerAsync(INativeTracker nativeTracker);
        Task RemoveNativeTrackerAsync(INativeTracker nativeTracker);
    }
}
