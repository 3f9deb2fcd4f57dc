/*
 * Sets one user profile property per call: SetUserProfile passes the string value and the
 * UserProfile member naming the property, with the running method, to the inherited Send.
 */
using System.Reflection;
using CyveZo.App.Tracking.Events;

namespace CyveZo.App.Tracking.Gandalf.Events
{
    /// <summary>
    /// The user profile properties the app sets.
    /// </summary>
    public enum UserProfile
    {
        AmountOfPersonalPrograms,
        AmountOfTinnitusPrograms,
        ConnectedNotCharging,
    }

    public interface IUserProfileEvent : ITrackingEvent
    {
        /// <summary>
        /// Counts such as AmountOfPersonalPrograms are passed as strings, so the caller formats the
        /// number.
        /// </summary>
        void SetUserProfile(string value, UserProfile userProfile);
    }

    public class UserProfileEvent : GandalfEvent, IUserProfileEvent
    {
        public UserProfileEvent(IEventTracker eventTracker)
            : base(eventTracker)
        {
        }

        public void SetUserProfile(string value, UserProfile userProfile)
            => Send(MethodBase.GetCurrentMethod(), value, userProfile);
    }
}
