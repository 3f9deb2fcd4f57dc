using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using CyveZo.App.Tracking.Events;

namespace CyveZo.App.Tracking.Gandalf.Events
{
    /// <summary>
    /// Base of the app's event classes. An event is named after its group (the class name without
    /// "Event") and the method that sends it, e.g. "Volume.VolumeChanged"; its data holds one entry
    /// per parameter of that method, keyed by the parameter name.
    /// </summary>
    public abstract class GandalfEvent : ActionEvent
    {
        protected GandalfEvent(IEventTracker eventTracker)
            : base(eventTracker)
        {
        }

        /// <summary>
        /// Values are given in the order of the method's parameters; each is written with the
        /// invariant culture (enums by name, null as an empty string).
        /// </summary>
        protected void Send(MethodBase method, params object[] values)
        {
            var parameters = method.GetParameters();
            var eventData = new Dictionary<string, string>();
            for (int i = 0; i < parameters.Length; i++)
            {
                eventData[parameters[i].Name] = Convert(values[i]);
            }
            EventTracker.Event(new EventType(Group + "." + method.Name), eventData);
        }

        private string Group
        {
            get
            {
                string name = GetType().Name;
                return name.EndsWith("Event") ? name.Substring(0, name.Length - "Event".Length) : name;
            }
        }

        private static string Convert(object value) => System.Convert.ToString(value, CultureInfo.InvariantCulture);
    }
}
