using System.Collections.Generic;

namespace CyveZo.App.Tracking.External.Persistence
{
    /// <summary>
    /// The event persistence.
    /// Use this to store events which should be sent to the server.
    /// </summary>
    public interface IEventPersistence
    {
        /// <summary>
        /// The write event.
        /// </summary>
        /// <param name="prefix">The prefix.</param>
        /// <param name="key">The key.</param>
        /// <param name="eventRecord">The message.</param>
        void WriteEvent(string prefix, string key, string eventRecord);

        /// <summary>
        /// The delete event.
        /// </summary>
        /// <param name="prefix">The prefix.</param>
        /// <param name="key">The key.</param>
        void DeleteEvent(string prefix, string key);

        /// <summary>
        /// Gets all values from the <see cref="IEventPersistence"/> with the specified prefix.
        /// </summary>
        /// <param name="prefix">The prefix.</param>
        /// <returns>The events.</returns>
        Dictionary<string, string> ReadEvents(string prefix);
    }
}
