/*
 * Records screen openings through two NavigatedTo overloads, one for a ViewType and one for a tab
 * index. Both reach the tracker as "Navigation.NavigatedTo". The first carries a viewType entry
 * holding the enum name and the second a selectedIndex entry, so the key shows which overload sent
 * it.
 */
using System.Reflection;
using CyveZo.App.Tracking.Events;

namespace CyveZo.App.Tracking.Gandalf.Events
{
    /// <summary>
    /// The screens whose opening is tracked.
    /// </summary>
    public enum ViewType
    {
        /// <summary>
        /// The first value, so a ViewType left at its default is sent as "None".
        /// </summary>
        None,
        Terms,
        Help,
        Finder,
        Flow,
        FittingRating,
        Legal,
        LegalInfo,
        ManufacturerView,
        PrivacyPolicyView,
        SupportView,
        SuggestedChanges,
        RfxDetails,
        RemoteOptimizationIntro,
        RFTPreFlight,
        CustomerApp_ROS_InstallGuide,
        COG_NUDGING_ARCHIVE,
    }

    public interface INavigationEvent : ITrackingEvent
    {
        void NavigatedTo(ViewType viewType);

        /// <summary>
        /// A tab of the main screen, by its index.
        /// </summary>
        void NavigatedTo(int selectedIndex);
    }

    public class NavigationEvent : GandalfEvent, INavigationEvent
    {
        public NavigationEvent(IEventTracker eventTracker)
            : base(eventTracker)
        {
        }

        public void NavigatedTo(ViewType viewType) => Send(MethodBase.GetCurrentMethod(), viewType);

        /// <summary>
        /// Tab 2, for example, is sent as selectedIndex "2".
        /// </summary>
        public void NavigatedTo(int selectedIndex) => Send(MethodBase.GetCurrentMethod(), selectedIndex);
    }
}
