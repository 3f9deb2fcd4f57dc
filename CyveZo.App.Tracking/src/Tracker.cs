/*
 * Returns one cached instance for each tracking-event interface. Reflection finds interfaces that
 * extend ITrackingEvent and pairs each with the single concrete class in the same assembly that
 * implements it. The first request creates that class, passing the native tracker to its
 * constructor, and caches the object. The assembly holding ITrackingEvent is scanned at
 * construction, and another assembly is scanned only when one of its event interfaces is first
 * requested.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using CyveZo.App.Tracking.Events;

namespace CyveZo.App.Tracking
{
    public class Tracker : ITracker
    {
        private Dictionary<TypeInfo, TypeInfo> _eventsMap;
        private readonly Dictionary<TypeInfo, ITrackingEvent> _eventsTrackers;
        protected readonly INativeTracker _nativeTracker;
        public Tracker(INativeTracker nativeTracker)
        {
            _nativeTracker = nativeTracker ?? throw new ArgumentNullException(nameof(nativeTracker));
            _eventsTrackers = new Dictionary<TypeInfo, ITrackingEvent>();
            TypeInfo actionEventTypeInfo = typeof(ITrackingEvent).GetTypeInfo();
            var assembly = actionEventTypeInfo.Assembly;
            AddEventsFromAssembly(assembly);
        }

        protected void AddEventsFromAssembly(Assembly assembly)
        {
            var actionEvents = assembly.DefinedTypes;
            var actionEventTypeInfo = typeof(ITrackingEvent).GetTypeInfo();
            var actionEventInterfaces = actionEvents.Where(t => t.IsInterface && t != actionEventTypeInfo && actionEventTypeInfo.IsAssignableFrom(t));
            // SingleOrDefault gives null when no concrete class implements the interface and
            // throws InvalidOperationException when two or more do; each call replaces the whole
            // map instead of merging into it.
            _eventsMap = actionEventInterfaces.ToDictionary(i => i, i => actionEvents.SingleOrDefault(t => !t.IsInterface && !t.IsAbstract && i.IsAssignableFrom(t)));

            // ToList copies the entries first, since removing keys while enumerating the
            // dictionary would throw.
            foreach (var invalidEvent in _eventsMap.Where(kv => kv.Value == null).ToList())
            {
                _eventsMap.Remove(invalidEvent.Key);
            }
        }

        public TEvent GetEvent<TEvent>()
            where TEvent : ITrackingEvent
        {
            TypeInfo trackingEventType = typeof(TEvent).GetTypeInfo();
            if (GetEvent(trackingEventType, true) is TEvent eventInstance)
            {
                return eventInstance;
            }
            return default(TEvent);
        }

        protected ITrackingEvent GetEvent(TypeInfo trackingEvent, bool loadAssembly)
        {
            if (!_eventsTrackers.TryGetValue(trackingEvent, out ITrackingEvent eventTracker))
            {
                if (!_eventsMap.TryGetValue(trackingEvent, out TypeInfo eventInstanceTypeInfo))
                {
                    if (loadAssembly)
                    {
                        AddEventsFromAssembly(trackingEvent.Assembly);
                        // Retries with loadAssembly false, so a type still unmapped after one scan
                        // of its own assembly throws instead of recursing again; asking for a
                        // concrete class instead of an interface also ends in that throw.
                        return GetEvent(trackingEvent, false);
                    }
                    throw new ArgumentOutOfRangeException(nameof(trackingEvent), "Unknown action event type " + trackingEvent.FullName);
                }
                // The class needs a public constructor that accepts the native tracker, such as an
                // ActionEvent subclass taking IEventTracker; otherwise CreateInstance throws.
                eventTracker = Activator.CreateInstance(eventInstanceTypeInfo.AsType(), _nativeTracker) as ITrackingEvent;
                _eventsTrackers[trackingEvent] = eventTracker;
            }

            return eventTracker;
        }
    }
}
