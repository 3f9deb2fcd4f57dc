using System;
using System.Collections.Generic;

namespace CyveZo.App.Tracking.External.Persistence
{
    using Newtonsoft.Json;

    /// <inheritdoc />
    public class EventRecord : IEventRecord
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="EventRecord"/> class.
        /// This constructor is used to create the serialized data.
        /// </summary>
        /// <param name="eventType">The event type.</param>
        /// <param name="eventData">The event data.</param>
        public EventRecord(IEventType eventType, Dictionary<string, string> eventData)
        {
            // Only the type name is stored; the transport rebuilds an EventType from it.
            this.EventType = eventType.Name;
            // Stored as given; a null value is left out of the JSON because of
            // NullValueHandling.Ignore.
            this.EventData = eventData;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="EventRecord"/> class.
        /// This constructor is used to deserialize the records.
        /// </summary>
        /// <param name="eventType">The event type.</param>
        /// <param name="eventData">The event data.</param>
        [JsonConstructor]
        protected EventRecord(string eventType, Dictionary<string, string> eventData)
        {
            // Used by Json.NET on read; the TimeStamp initializer still runs here, so the restored
            // value comes from the JSON only if the serializer sets it after construction.
            this.EventType = eventType;
            this.EventData = eventData;
        }

        /// <inheritdoc />
        [JsonProperty]
        public DateTime TimeStamp { get; private set; } = DateTime.UtcNow;

        /// <inheritdoc />
        [JsonProperty]
        public string EventType { get; }

        /// <inheritdoc />
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public Dictionary<string, string> EventData { get; }
    }
}
