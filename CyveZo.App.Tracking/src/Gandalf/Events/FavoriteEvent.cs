/*
 * Records a favorite being added as "Favorite.Added" with seven entries, one per parameter; the
 * ids are written as unsigned numbers and fromOverview as True or False.
 */
using System.Reflection;
using CyveZo.App.Tracking.Events;

namespace CyveZo.App.Tracking.Gandalf.Events
{
    public interface IFavoriteEvent : ITrackingEvent
    {
        void Added(uint environmentId, uint programIndex, string action, string name, string autoUpdate, string locationEnabled, bool fromOverview);
    }

    public class FavoriteEvent : GandalfEvent, IFavoriteEvent
    {
        public FavoriteEvent(IEventTracker eventTracker)
            : base(eventTracker)
        {
        }

        public void Added(uint environmentId, uint programIndex, string action, string name, string autoUpdate, string locationEnabled, bool fromOverview)
            => Send(MethodBase.GetCurrentMethod(), environmentId, programIndex, action, name, autoUpdate, locationEnabled, fromOverview);
    }
}
