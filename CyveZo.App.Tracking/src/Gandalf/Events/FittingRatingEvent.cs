/*
 * Sends "FittingRating.FittingRatingSucceded", spelled exactly as the method is named, because the
 * event name comes from the method; renaming the method changes the name the tracker receives.
 */
using System.Reflection;
using CyveZo.App.Tracking.Events;

namespace CyveZo.App.Tracking.Gandalf.Events
{
    public interface IFittingRatingEvent : ITrackingEvent
    {
        void FittingRatingSucceded(string caller, string fittingComparison, string rating);
    }

    public class FittingRatingEvent : GandalfEvent, IFittingRatingEvent
    {
        public FittingRatingEvent(IEventTracker eventTracker)
            : base(eventTracker)
        {
        }

        public void FittingRatingSucceded(string caller, string fittingComparison, string rating)
            => Send(MethodBase.GetCurrentMethod(), caller, fittingComparison, rating);
    }
}
