/*
 * Holds an event name taken from an enum member's ToString or from a given string.
 */
using System;

namespace CyveZo.App.Tracking
{
    public class EventType : IEventType
    {
        public EventType(Enum eventType)
        {
            Name = eventType.ToString();
        }
        public EventType(string eventType)
        {
            Name = eventType;
        }

        public string Name { get; private set; }
    }
}
