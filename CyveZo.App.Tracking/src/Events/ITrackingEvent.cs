/*
 * Marker interface; Tracker maps interfaces that extend it to implementing classes.
 */
namespace CyveZo.App.Tracking.Events
{
    public interface ITrackingEvent
    {

    }
}
