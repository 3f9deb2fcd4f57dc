// Stand-in for the Localytics SDK (not served): keeps what the app tells it; nothing is sent.
using System.Collections.Generic;
using LocalyticsXamarin.Common;

namespace LocalyticsXamarin.Common
{
    public enum XFLLProfileScope
    {
        Application,
        Organization,
    }
}

namespace LocalyticsXamarin.Shared
{
    /// <summary>
    /// Customer details, profile attributes and custom dimensions are kept; tagged events and
    /// screens are kept as unsent. The app key is the one the SDK was integrated with: none here.
    /// </summary>
    public class LocalyticsSDK
    {
        private readonly object _lock = new object();
        private readonly Dictionary<uint, string> _dimensions = new Dictionary<uint, string>();
        private readonly Dictionary<(string, XFLLProfileScope), string> _profile = new Dictionary<(string, XFLLProfileScope), string>();
        private readonly List<KeyValuePair<string, IDictionary<string, string>>> _events = new List<KeyValuePair<string, IDictionary<string, string>>>();
        private readonly List<string> _screens = new List<string>();

        public static LocalyticsSDK SharedInstance { get; } = new LocalyticsSDK();

        public string AppKey { get; private set; }

        public bool OptedOut { get; set; }

        public string CustomerFirstName { get; private set; }

        public string CustomerLastName { get; private set; }

        public string CustomerFullName { get; private set; }

        public string CustomerEmail { get; private set; }

        public void SetCustomerFirstName(string firstName) => CustomerFirstName = firstName;

        public void SetCustomerLastName(string lastName) => CustomerLastName = lastName;

        public void SetCustomerFullName(string fullName) => CustomerFullName = fullName;

        public void SetCustomerEmail(string email) => CustomerEmail = email;

        public void SetProfileAttribute(string attribute, XFLLProfileScope scope, string value)
        {
            lock (_lock)
            {
                _profile[(attribute, scope)] = value;
            }
        }

        public string GetCustomDimension(uint dimension)
        {
            lock (_lock)
            {
                return _dimensions.TryGetValue(dimension, out var value) ? value : null;
            }
        }

        public void SetCustomDimension(string value, uint dimension)
        {
            lock (_lock)
            {
                _dimensions[dimension] = value;
            }
        }

        /// <summary>
        /// An opted-out user's events and screens are not kept.
        /// </summary>
        public void TagEvent(string eventName, IDictionary<string, string> attributes = null)
        {
            lock (_lock)
            {
                if (!OptedOut)
                {
                    _events.Add(new KeyValuePair<string, IDictionary<string, string>>(eventName, attributes));
                }
            }
        }

        public void TagScreen(string screen)
        {
            lock (_lock)
            {
                if (!OptedOut)
                {
                    _screens.Add(screen);
                }
            }
        }
    }
}
