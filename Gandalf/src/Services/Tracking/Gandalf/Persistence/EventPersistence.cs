using System;
using System.Collections.Generic;
using System.Linq;
using CyveZo.App.Tracking.External.Persistence;
using Persistence;

namespace CyveZo.App.Tracking.Gandalf.Persistence
{
    /// <summary>
    /// Keeps tracking events in the user settings, each under the setting name "prefix.key".
    /// </summary>
    public class EventPersistence : IEventPersistence
    {
        private readonly IPersistenceManager _persistenceManager;

        public EventPersistence(IPersistenceManager persistenceManager)
        {
            _persistenceManager = persistenceManager ?? throw new ArgumentNullException(nameof(persistenceManager));
        }

        public void WriteEvent(string prefix, string key, string eventRecord)
        {
            _persistenceManager.SetUserSetting(SettingName(prefix, key), eventRecord);
        }

        public void DeleteEvent(string prefix, string key)
        {
            _persistenceManager.DeleteUserSetting(SettingName(prefix, key));
        }

        /// <summary>
        /// The events are returned under their keys, without the prefix, as DeleteEvent takes them.
        /// </summary>
        public Dictionary<string, string> ReadEvents(string prefix)
        {
            string start = SettingName(prefix, string.Empty);
            // The settings match by substring, so only names that begin with the prefix are kept.
            return _persistenceManager.GetUserSettingsForStringWildCard(start)
                .Where(setting => setting.Key.StartsWith(start, StringComparison.Ordinal))
                .ToDictionary(setting => setting.Key.Substring(start.Length), setting => setting.Value as string);
        }

        private static string SettingName(string prefix, string key) => prefix + "." + key;
    }
}
