/*
 * Gives each of the app's tracking events a named accessor on ITracker. Every method is a one-line
 * extension that asks the tracker for the event by its interface type through GetEvent, so what
 * comes back, and whether it is the same instance on each call, rests on GetEvent. Callers write
 * tracker.VolumeEvent().VolumeChanged(...) instead of spelling out the generic call.
 */
using CyveZo.App.Tracking.Gandalf.Events;

namespace CyveZo.App.Tracking.Gandalf.Extensions
{
    /// <summary>
    /// The app's events, each taken from the tracker by its interface.
    /// </summary>
    public static class TrackerExtensions
    {
        /// <summary>
        /// A new event type needs an interface, a class and a line here; only the interface
        /// appears, so the class behind it is whatever GetEvent resolves.
        /// </summary>
        public static INavigationEvent NavigationEvent(this ITracker tracker) => tracker.GetEvent<INavigationEvent>();
        public static IMobileDeviceSupportsStreamingEvent MobileDeviceSupportsStreamingEvent(this ITracker tracker) => tracker.GetEvent<IMobileDeviceSupportsStreamingEvent>();
        /// <summary>
        /// Method names match the interface without its leading I, e.g. IRSREvent becomes
        /// RSREvent().
        /// </summary>
        public static IRSREvent RSREvent(this ITracker tracker) => tracker.GetEvent<IRSREvent>();
        public static IVolumeEvent VolumeEvent(this ITracker tracker) => tracker.GetEvent<IVolumeEvent>();
        public static ICustomDimensionEvent CustomDimensionEvent(this ITracker tracker) => tracker.GetEvent<ICustomDimensionEvent>();
        public static ISoundEnhancerEvent SoundEnhancerEvent(this ITracker tracker) => tracker.GetEvent<ISoundEnhancerEvent>();
        public static IRFUEvent RFUEvent(this ITracker tracker) => tracker.GetEvent<IRFUEvent>();
        public static IGuidingTipsEvent GuidingTipsEvent(this ITracker tracker) => tracker.GetEvent<IGuidingTipsEvent>();
        public static IMuteEvent MuteEvent(this ITracker tracker) => tracker.GetEvent<IMuteEvent>();
        public static IUserProfileEvent UserProfileEvent(this ITracker tracker) => tracker.GetEvent<IUserProfileEvent>();
        public static IProgramEvent ProgramEvent(this ITracker tracker) => tracker.GetEvent<IProgramEvent>();
        public static ITSGEvent TSGEvent(this ITracker tracker) => tracker.GetEvent<ITSGEvent>();
        public static ITermsAndConditionEvent TermsAndConditionEvent(this ITracker tracker) => tracker.GetEvent<ITermsAndConditionEvent>();
        public static IQuickButtonEvent QuickButtonEvent(this ITracker tracker) => tracker.GetEvent<IQuickButtonEvent>();
        public static IFinderEvent FinderEvent(this ITracker tracker) => tracker.GetEvent<IFinderEvent>();
        public static IFavoriteEvent FavoriteEvent(this ITracker tracker) => tracker.GetEvent<IFavoriteEvent>();
        public static IProgramEditEvent ProgramEditEvent(this ITracker tracker) => tracker.GetEvent<IProgramEditEvent>();
        public static IChargingEvent ChargingEvent(this ITracker tracker) => tracker.GetEvent<IChargingEvent>();
        /// <summary>
        /// OptimizeMFIEvent() returns IOptimizeMFIEvent, so callers depend on the interface and not
        /// on the class of the same name.
        /// </summary>
        public static IOptimizeMFIEvent OptimizeMFIEvent(this ITracker tracker) => tracker.GetEvent<IOptimizeMFIEvent>();
        public static IMixInEvent MixInEvent(this ITracker tracker) => tracker.GetEvent<IMixInEvent>();
        public static IFittingRatingEvent FittingRatingEvent(this ITracker tracker) => tracker.GetEvent<IFittingRatingEvent>();
        /// <summary>
        /// Nothing here caches the result; each call goes to GetEvent again.
        /// </summary>
        public static IDemoModeEvent DemoModeEvent(this ITracker tracker) => tracker.GetEvent<IDemoModeEvent>();
    }
}
