/*
 * Event data for a setting change, built only through the Deleted and Changed factories because
 * the property setters are private.
 */
using System;
namespace Persistence
{
    public class UserSettingsChangedEventArgs: EventArgs
    {
        /// <summary>
        /// Deleted leaves Value null, so handlers should check IsDeleted before reading it.
        /// </summary>
        public static UserSettingsChangedEventArgs Deleted(string preferenceName) => new UserSettingsChangedEventArgs { IsDeleted = true, PreferenceName = preferenceName };

        public static UserSettingsChangedEventArgs Changed(string preferenceName, object value) => new UserSettingsChangedEventArgs { IsDeleted = false, PreferenceName = preferenceName, Value = value };

        public bool IsDeleted { get; private set; }

        public string PreferenceName { get; private set; }

        public object Value { get; private set; }
    }
}
