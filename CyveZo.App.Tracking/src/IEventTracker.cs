/*
 * Contract for reporting a named event, with no data, one key-value pair or a dictionary;
 * IEventType supplies the name.
 */
using System.Collections.Generic;

namespace CyveZo.App.Tracking
{
    public interface IEventTracker
    {
        void Event(IEventType eventType);
        void Event(IEventType eventType, string key, string value);
        void Event(IEventType eventType, Dictionary<string, string> eventData);
    }

    public interface IEventType
    {
        string Name { get; }
    }
}
