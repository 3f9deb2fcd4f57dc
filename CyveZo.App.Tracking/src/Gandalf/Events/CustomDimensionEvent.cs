/*
 * Sets a user dimension through two overloads, one taking a CustomDimension value and one an
 * integer. Both are sent as "CustomDimension.SetCustomDimension" with entries value and dimension,
 * so the receiver can tell them apart only by the text of value.
 */
using System.Reflection;
using CyveZo.App.Tracking.Events;

namespace CyveZo.App.Tracking.Gandalf.Events
{
    /// <summary>
    /// The user dimensions the app sets.
    /// </summary>
    public enum UserDimension
    {
        Users,
        Personal,
        ProgramCount,
        NudgingLevel,
        /// <summary>
        /// An alias with the same value as NudgingLevel; converting either one to text yields one
        /// of the two names, not necessarily the one written in the code.
        /// </summary>
        NudgeLevel = NudgingLevel,
    }

    /// <summary>
    /// Values of the Users and Personal dimensions.
    /// </summary>
    public enum CustomDimension
    {
        TinnitusUsers,
        NotTinnitusUsers,
        IsInDemoMode,
        NotDemoMode,
    }

    public interface ICustomDimensionEvent : ITrackingEvent
    {
        void SetCustomDimension(CustomDimension value, UserDimension dimension);
        void SetCustomDimension(int value, UserDimension dimension);
    }

    public class CustomDimensionEvent : GandalfEvent, ICustomDimensionEvent
    {
        public CustomDimensionEvent(IEventTracker eventTracker)
            : base(eventTracker)
        {
        }

        public void SetCustomDimension(CustomDimension value, UserDimension dimension) => Send(MethodBase.GetCurrentMethod(), value, dimension);

        /// <summary>
        /// The integer is written with the invariant culture, so 3 is sent as "3".
        /// </summary>
        public void SetCustomDimension(int value, UserDimension dimension) => Send(MethodBase.GetCurrentMethod(), value, dimension);
    }
}
