using System;
using Newtonsoft.Json;

namespace Gandalf.OpenTok.SignalProtocol
{
    /// <summary>
    /// Signaling class that represents the sender and the timestamp of the signal.
    /// By directly instanciation the BaseSignal we create a generic signal that contains
    /// only the sender and a time stamp (on creation).
    /// </summary>
    public class BaseSignal
    {
        public string Sender { get; set; }

        /// <summary>
        /// Fixed at construction in UTC. It has no setter, so deserialized copies take their own
        /// creation time.
        /// </summary>
        public DateTime Timestamp { get; }

        public const string SENDER_APP = "app";

        public const string SENDER_FSW = "fsw";

        public BaseSignal(string sender)
        {
            this.Sender = sender;
            this.Timestamp = DateTime.UtcNow;
        }

        /// <summary>
        /// Serializes the runtime type, so subclass properties are included.
        /// </summary>
        public string ToJson()
        {
            return JsonConvert.SerializeObject(this, Formatting.Indented);
        }
    }
}
