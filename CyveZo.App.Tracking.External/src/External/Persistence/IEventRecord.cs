using System;
using System.Collections.Generic;

namespace CyveZo.App.Tracking.External.Persistence
{
    using Newtonsoft.Json;

    /// <summary>
    /// The event record interface.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public interface IEventRecord
    {
        /// <summary>
        /// Gets the time stamp.
        /// </summary>
        [JsonProperty]
        DateTime TimeStamp { get; }

        /// <summary>
        /// Gets the event type for logging.
        /// </summary>
        [JsonProperty]
        string EventType { get; }

        /// <summary>
        /// Gets the event data. It is stored as key-value-pair.
        /// </summary>
        [JsonProperty]
        Dictionary<string, string> EventData { get; }
    }
}
