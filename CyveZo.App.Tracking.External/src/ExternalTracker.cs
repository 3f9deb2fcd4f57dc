using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace CyveZo.App.Tracking
{
    using Newtonsoft.Json;

    using CyveZo.App.Tracking.External.Persistence;

    /// <summary>
    /// The external tracker.
    /// Use this class to safely write events. 
    /// </summary>
    public class ExternalTracker : INativeTracker
    {
        /// <summary>
        /// The prefix for external tracking events.
        /// </summary>
        public static readonly string Prefix = "tracking";

        /// <summary>
        /// The event persistence.
        /// </summary>
        private readonly IEventPersistence _eventPersistence;

        /// <summary>
        /// The value indicating whether the tracker is enabled.
        /// </summary>
        private bool _enabled;

        /// <summary>
        /// Initializes a new instance of the <see cref="ExternalTracker"/> class.
        /// </summary>
        /// <param name="eventPersistence">The event persistence.</param>
        public ExternalTracker(
            IEventPersistence eventPersistence)
        {
            _eventPersistence = eventPersistence ?? throw new ArgumentNullException(nameof(eventPersistence));
        }

        /// <inheritdoc/>
        public void Event(IEventType eventType)
        {
            // A null dictionary makes the stored record omit EventData entirely.
            this.Event(eventType, null);
        }

        /// <inheritdoc/>
        public void Event(IEventType eventType, string key, string value)
        {
            this.Event(eventType, new Dictionary<string, string> { { key, value } });
        }

        /// <inheritdoc/>
        public void Event(IEventType eventType, Dictionary<string, string> eventData)
        {
            // While disabled, events are dropped, not queued for later.
            if (!_enabled)
            {
                return;
            }

            // Null values become empty strings, so a stored record never holds a null value; a
            // duplicate-free copy is taken so later changes to the caller's dictionary are not
            // persisted.
            IEventRecord record = new EventRecord(
                eventType,
                eventData?.ToDictionary(e => e.Key, e => e.Value ?? string.Empty));

            // Each event gets a fresh Guid key under the shared prefix, so the transport can
            // delete exactly the record it sent.
            _eventPersistence.WriteEvent(Prefix, $"{Guid.NewGuid()}", JsonConvert.SerializeObject(record));
        }

        /// <inheritdoc/>
        public void Initialize()
        {
        }

        /// <inheritdoc/>
        public Task<NativeTrackerEnabled> IsEnabledAsync()
        {
            return Task.FromResult(_enabled ? NativeTrackerEnabled.Enabled : NativeTrackerEnabled.Disabled);
        }

        /// <inheritdoc/>
        public Task SetEnabledAsync(NativeTrackerEnabled enabled)
        {
            // Any value other than Disabled counts as enabled.
            _enabled = enabled != NativeTrackerEnabled.Disabled;
            return Task.FromResult<object>(null);
        }
    }
}
