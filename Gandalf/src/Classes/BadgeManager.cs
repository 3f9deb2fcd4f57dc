/*
 * Keeps per-key badge counts in memory, loads them from a JSON file when constructed and writes
 * them back only when Save is called. SetCount validates and stores a count, removes the key at
 * zero, and raises TotalChanged only if the stored value really changed. Totals are sums over all
 * keys, or over one of two fixed key lists chosen by the hearing model's DemoMode. A DemoMode
 * change also raises TotalChanged so that listeners read the totals again. SyncMyBrandNameTotal
 * clears the consent count once a grace period, measured from a start time in user settings, has
 * passed.
 */
using System;
using System.Linq;
using System.ComponentModel;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Globalization;
using Newtonsoft.Json;
using Model;
using Persistence;
using Common;
using MvvmCross.Platform;
using MvvmCross;

namespace Gandalf.Classes
{
    public class BadgeManager : IBadgeManager, IDisposable
    {
        /// <summary>
        /// Grace period added to UtcStartTime. It counts as expired only strictly after the start
        /// time plus 14 days.
        /// </summary>
        private TimeSpan Interval { get; set; } = TimeSpan.FromDays(14);
        /// <summary>
        /// After SetCount, only nonzero counts are present, because zero removes the key. Entries
        /// loaded from the file are kept exactly as the file gives them.
        /// </summary>
        private readonly ConcurrentDictionary<string, int> _countsDictionary;
        private readonly IPersistenceManager _persistenceManager;
        private readonly IFileSystemAdapter _fileSystemAdapter;
        private readonly IHearingModel _hearingModel;

        public BadgeManager(IPersistenceManager persistenceManager,
            IFileSystemAdapter fileSystemAdapter,
            IHearingModel hearingModel)
        {
            _persistenceManager = persistenceManager ?? throw new ArgumentNullException(nameof(persistenceManager));
            _fileSystemAdapter = fileSystemAdapter ?? throw new ArgumentNullException(nameof(fileSystemAdapter));
            _hearingModel = hearingModel ?? throw new ArgumentNullException(nameof(hearingModel));
            // A missing, empty or unreadable file yields an empty set of counts.
            _countsDictionary = Load();
            // This subscription keeps the manager referenced by the hearing model until
            // Dispose(true) removes it. The finalizer path does not unsubscribe.
            _hearingModel.PropertyChanged += PropertyChanged;
        }

        ~BadgeManager()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                _hearingModel.PropertyChanged -= PropertyChanged;
            }
        }

        public event EventHandler TotalChanged;

        /// <summary>
        /// For example, SetCount(3, "A") on an empty store adds A and raises TotalChanged.
        /// Repeating it raises nothing. SetCount(0, "A") then removes A and raises the event again.
        /// </summary>
        public void SetCount(int count, string key)
        {
            if (string.IsNullOrWhiteSpace(key))
            {
                throw new ArgumentNullException(nameof(key));
            }

            if (count < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(count), count, "Count must be 0 or higher");
            }

            if (Update(key, count))
            {
                TotalChanged.Raise(this);
            }
        }

        public void Save()
        {
            // The counts are copied to a plain Dictionary so the JSON is a simple object of
            // key-count pairs, the same shape Load deserializes.
            var dictionary = _countsDictionary.ToDictionary(kv => kv.Key, kv => kv.Value);
            _fileSystemAdapter.WriteText(Filename, JsonConvert.SerializeObject(dictionary));
        }

        /// <summary>
        /// Applies the consent grace rule. If that clears the consent count, TotalChanged is raised
        /// through SetCount.
        /// </summary>
        public void SyncMyBrandNameTotal()
        {
            SyncConsentGracePeriod();
        }

        public int GetTotal()
        {
            return _countsDictionary.Sum(kv => kv.Value);
        }

        public int GetTotal(string key)
        {
            // Unknown keys count as 0, which matches zero counts being removed rather than stored.
            return _countsDictionary.TryGetValue(key, out int value) ? value : 0;
        }

        public int GetMyBrandNameTotal()
        {
            var isDemoMode = _hearingModel.DemoMode;
            // Demo mode swaps RfuPushCountKey and RftRatingPushCountKey for their demo variants,
            // and the other six keys are shared. For example, with RfuPushCountKey 2,
            // RfuPushDemoCountKey 5 and ConsentCountKey 1, the total is 3 normally and 6 in demo.
            var key = isDemoMode ? MyBrandNameDemoKeys : MyBrandNameKeys;
            return _countsDictionary.Where(kv => key.Contains(kv.Key)).Sum(kv => kv.Value);
        }

        private void PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only DemoMode is handled, because it switches which key list GetMyBrandNameTotal
            // sums. No stored count changes.
            if (sender == _hearingModel && e.PropertyName == nameof(IHearingModel.DemoMode))
            {
                TotalChanged.Raise(this);
            }
        }

        private ConcurrentDictionary<string, int> Load()
        {
            string text = _fileSystemAdapter.ReadText(Filename);
            if (string.IsNullOrEmpty(text))
            {
                return new ConcurrentDictionary<string, int>();
            }

            try
            {
                // JSON text "null" gives a null dictionary, and passing that to the constructor
                // throws, so it falls into the same empty fallback.
                var dictionary = JsonConvert.DeserializeObject<Dictionary<string, int>>(text);
                return new ConcurrentDictionary<string, int>(dictionary);
            }
            catch (Exception)
            {
                // overwrite bad content
                return new ConcurrentDictionary<string, int>();
            }
        }

        private bool Update(string key, int count)
        {
            if (count == 0)
            {
                // Returns true only if the key existed, so clearing an absent key raises no event.
                return _countsDictionary.TryRemove(key, out _);
            }

            bool changed = true;
            // The update lambda runs only when the key already exists, and under contention it may
            // run more than once. For a fresh add, changed stays true.
            _countsDictionary.AddOrUpdate(key, count, (k, v) =>
            {
                changed = v != count;
                return count;
            });
            return changed;
        }

        private void SyncConsentGracePeriod()
        {
            // If the user has surpassed the grace period and there is possible count for CONSENT, then we set it to 0
            int consentCount = GetTotal(ConsentCountKey);
            bool hasConsent = consentCount > 0;
            // UTC is used for the current time so the result does not depend on the device time
            // zone.
            bool gracePeriodHasExpired = GracePeriodHasExpired(DateTime.UtcNow);
            if (hasConsent && gracePeriodHasExpired)
            {
                // Remove consent from the badge numbers list
                SetCount(0, ConsentCountKey);
            }
        }

        private bool GracePeriodHasExpired(DateTime currentUtcTime)
        {
            // With no stored start time, UtcStartTime is DateTime.MinValue, so any current time
            // counts as past the grace period.
            return currentUtcTime > UtcStartTime + Interval;
        }

        private DateTime UtcStartTime
        {
            get
            {
                string rawValue = _persistenceManager.GetUserSettingAsString("Gandalf.Consent.ConsentRule.AppUtcStartTimeKey");
                if (string.IsNullOrEmpty(rawValue))
                {
                    return DateTime.MinValue;
                }

                // Parsed with the invariant culture. Text in an unparseable format throws
                // FormatException out of SyncMyBrandNameTotal.
                return DateTime.Parse(rawValue, CultureInfo.InvariantCulture);
            }
        }

        /// <summary>Indicates all the "badge" keys used to count "My Brand Name" tab</summary>
        public const string CloudUpdatesAndRequests = nameof(CloudUpdatesAndRequests);
        public const string RftPushCountKey = nameof(RftPushCountKey);
        public const string RfuPushCountKey = nameof(RfuPushCountKey);
        public const string RfuPushDemoCountKey = nameof(RfuPushDemoCountKey);
        public const string RftRatingPushCountKey = nameof(RftRatingPushCountKey);
        public const string RftRatingDemoCountKey = nameof(RftRatingDemoCountKey);
        public const string ConsentCountKey = nameof(ConsentCountKey);
        /// <summary>
        /// The value differs from the constant's name, so the file stores this count under
        /// "PermissionsCountKey".
        /// </summary>
        public const string VoipPermissionsCountKey = "PermissionsCountKey";
        public const string LocationPermissionsCountKey = nameof(LocationPermissionsCountKey);
        public const string DirectAudioStreamingCountKey = nameof(DirectAudioStreamingCountKey);


        static readonly string[] MyBrandNameKeys = new[] {
            CloudUpdatesAndRequests,
            RftPushCountKey,
            ConsentCountKey,
            RfuPushCountKey,
            RftRatingPushCountKey,
            VoipPermissionsCountKey,
            LocationPermissionsCountKey,
            DirectAudioStreamingCountKey,
        };
        static readonly string[] MyBrandNameDemoKeys = new[] {
            CloudUpdatesAndRequests,
            RftPushCountKey,
            ConsentCountKey,
            RfuPushDemoCountKey,
            RftRatingDemoCountKey,
            VoipPermissionsCountKey,
            LocationPermissionsCountKey,
            DirectAudioStreamingCountKey,
        };
        /// <summary>
        /// Load and Save use this same name, so counts saved earlier are read back on the next
        /// construction.
        /// </summary>
        private const string Filename = "NotificationsManager.json";
    }
}
