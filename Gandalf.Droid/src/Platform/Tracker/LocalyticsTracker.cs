/*
 * Tracker backed by the shared Localytics SDK instance that tags events and screens, sets customer
 * profile fields and custom dimensions, and switches opt-out. Dimension and opt-out values are
 * read on a thread-pool task and written only when they differ from the request. Those methods are
 * async void, so their callers return before the write happens.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Common.Tracking;
using LocalyticsXamarin.Common;
using LocalyticsXamarin.Shared;

namespace Gandalf.Droid.Platform.Tracker
{
    public class LocalyticsTracker : ITracker
    {
        private readonly LocalyticsSDK _localytics = LocalyticsSDK.SharedInstance;

        public void Initialize()
        {
        }

        public string CreateAuthentication(string firstName, string lastName, string email, string phoneNumber)
        {
            // Each field is sent only when it is non-empty, and the full name needs both parts;
            // for example, "Ann" with a null last name sets only the first name.
            if (!string.IsNullOrEmpty(firstName))
            {
                _localytics.SetCustomerFirstName(firstName);
            }

            if (!string.IsNullOrEmpty(lastName))
            {
                _localytics.SetCustomerLastName(lastName);
            }

            if (!string.IsNullOrEmpty(firstName) && !string.IsNullOrEmpty(lastName))
            {
                _localytics.SetCustomerFullName($"{firstName} {lastName}");
            }

            if (!string.IsNullOrEmpty(email))
            {
                _localytics.SetCustomerEmail(email);
            }

            if (!string.IsNullOrEmpty(phoneNumber))
            {
                _localytics.SetProfileAttribute("phoneNumber", XFLLProfileScope.Application, phoneNumber);
            }

            // The SDK app key is returned no matter which fields were sent.
            return _localytics.AppKey;
        }

        /// <summary>
        /// The activityType/attrib pair is merged into eventData only when both are non-null. If
        /// activityType is already a key in eventData, the attrib value is kept for that key.
        /// </summary>
        public void Event(string eventName, string activityType, string attrib, Dictionary<string, string> eventData = null)
        {
            // If activityType or attrib is null, eventData is used unchanged.
            if (eventData != null && activityType != null && attrib != null)
            {
                var activityDictionary = new Dictionary<string, string>
                {
                    { activityType, attrib }
                };

                var combinedEventDataDictionary = activityDictionary.Concat(eventData);
                // Example: attrib "x" under key "type" with eventData {type:"y", a:"b"} gives
                // {type:"x", a:"b"}.
                eventData = combinedEventDataDictionary.GroupBy(k => k.Key).ToDictionary(g => g.Key, g => g.First().Value);
            }
            else if (activityType != null && attrib != null)
            {
                // With no eventData, the pair alone becomes the attribute set.
                eventData = new Dictionary<string, string>
                {
                    { activityType, attrib }
                };
            }

            // A null or empty dictionary tags only the bare event name.
            if (eventData == null || (eventData?.Count ?? 0) == 0)
            {
                _localytics.TagEvent(eventName);
            }
            else
            {
                _localytics.TagEvent(eventName, eventData);
            }
        }

        public void Page(string eventName)
        {
            _localytics.TagScreen(eventName);
        }

        public void ForEveryEvent(string name, string value)
        {

        }

        public void PushToken(object token)
        {
        }

        public void Set(string name, string value)
        {
        }

        public bool TrackInDemoMode()
        {
            // always track in demo mode
            // this can make for some noisy data but we have to have it when in demo mode
            // else we lose too much info
            return true;
        }

        public async void SetCustomDimension(string val, UserDimension dimension)
        {
            // The enum member's number is used as the Localytics dimension index; for example, a
            // member with value 2 reads and writes dimension 2.
            var currentDimension = await Task.Run(() => _localytics.GetCustomDimension(System.Convert.ToUInt32(dimension)));
            // only set the dimension when it has a new value
            if (val != currentDimension)
            {
                _localytics.SetCustomDimension(val, System.Convert.ToUInt32(dimension));
            }
        }

        public void SetUserProfile(string val, string attrib)
        {
            // Empty values are skipped, so this method cannot clear an attribute.
            if (!string.IsNullOrEmpty(val))
            {
                _localytics.SetProfileAttribute(attrib, XFLLProfileScope.Application, val);
            }
        }

        public async void SetOptedIn(bool analyticsAvailable)
        {
            var opt = analyticsAvailable;
            // OptedOut is the inverse of analyticsAvailable, so equal values mean the SDK
            // disagrees with the request. For example, available true with OptedOut true sets
            // OptedOut to false.
            var currentValue = await Task.Run(() => _localytics.OptedOut);
            if (opt == currentValue)
            {
                _localytics.OptedOut = !analyticsAvailable;
            }
        }
    }
}
