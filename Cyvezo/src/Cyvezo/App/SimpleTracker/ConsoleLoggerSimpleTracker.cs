/*
 * Implements ISimpleTracker with no output: the two single-event overloads have empty bodies, and
 * the dictionary overload only looks up each property value, then discards it.
 */
using System.Collections.Generic;

namespace Cyvezo.App.SimpleTracker
{
    public class ConsoleLoggerSimpleTracker : ISimpleTracker
    {
        public void Track(string eventName)
        {
        }

        public void Track(string eventName, string key, string value)
        {
        }

        public void Track(string eventName, IDictionary<string, string> properties)
        {
            foreach (var key in properties.Keys)
            {
                properties.TryGetValue(key, out var value);
            }
        }
    }
}
