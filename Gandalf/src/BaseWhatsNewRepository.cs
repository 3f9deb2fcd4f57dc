/*
 * Loads the What's New content once from an embedded JSON resource, adds the versions whose alert
 * was already recorded in user settings, and caches the result. Get triggers LoadData, which first
 * deserializes the resource named by the subclass and then fills SavedVersions from settings with
 * a wildcard lookup on the shared key prefix. AddWhatsNewVersion writes a new setting and appends
 * the same key to the cached list, so it relies on Get having filled the cache first.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Persistence;

namespace Gandalf
{
    public abstract class BaseWhatsNewRepository : IWhatsNewRepository
    {
        private readonly IPersistenceManager PersistenceManager;
        /// <summary>
        /// Manifest resource name supplied by each subclass; a null or empty value makes loading
        /// throw ArgumentNullException.
        /// </summary>
        protected abstract string WhatsNewJsonFile { get; }
        private WhatsNewData _cachedWhatsNewModel;
        /// <summary>
        /// Prefix of every per-version setting key; GetPersistedData's wildcard lookup matches on
        /// it.
        /// </summary>
        public const string WhatsNewAlertHasBeenShownForVersionRow = "settings.whats.new.alert.shown.for.version";

        protected BaseWhatsNewRepository(IPersistenceManager persistenceManager)
        {
            PersistenceManager = persistenceManager;
        }

        public WhatsNewData Get()
        {
            // Loads on the first call only; later calls return the same instance, including any
            // versions added since.
            return _cachedWhatsNewModel = _cachedWhatsNewModel ?? LoadData();
        }

        public void AddWhatsNewVersion(string appVersionBuild)
        {
            // Example: build "2.3.1" gives key "settings.whats.new.alert.shown.for.version.2.3.1";
            // SavedVersions holds these full keys, not bare version strings.
            string key = $"{WhatsNewAlertHasBeenShownForVersionRow}.{appVersionBuild}";
            PersistenceManager.SetUserSetting(key, true);
            this._cachedWhatsNewModel.SavedVersions.Add(key);
        }

        private WhatsNewData LoadData()
        {
            WhatsNewData configurationData = GetConfigurationData();
            return GetPersistedData(configurationData);
        }

        private WhatsNewData GetConfigurationData()
        {
            if (string.IsNullOrEmpty(WhatsNewJsonFile))
            {
                throw new ArgumentNullException(nameof(WhatsNewJsonFile));
            }

            // The resource is looked up in the assembly that holds Resources.Strings, so the JSON
            // must be embedded there.
            var jsonFileContent = new StreamReader(typeof(Resources.Strings).GetTypeInfo().Assembly.GetManifestResourceStream(WhatsNewJsonFile)).ReadToEnd();
            // A null deserialization result is replaced by an empty WhatsNewData with no items and
            // ForceWhatsNew false.
            return JsonConvert.DeserializeObject<WhatsNewData>(jsonFileContent) ?? new WhatsNewData();
        }

        private WhatsNewData GetPersistedData(WhatsNewData whatsNewModel)
        {
            KeyValuePair<string, object>[] valuePairs = this.PersistenceManager.GetUserSettingsForStringWildCard(WhatsNewAlertHasBeenShownForVersionRow);
            // Only the setting keys are kept; a null lookup result gives an empty list.
            whatsNewModel.SavedVersions = valuePairs?.Select(x => x.Key).ToList() ?? new List<string>();
            return whatsNewModel;
        }
    }
}
