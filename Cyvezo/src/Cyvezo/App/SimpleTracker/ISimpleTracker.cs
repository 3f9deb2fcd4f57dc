/*
 * Tracking contract: an event name alone, with one key and value, or with a dictionary of string
 * properties.
 */
using System.Collections.Generic;

namespace Cyvezo.App.SimpleTracker
{
    public interface ISimpleTracker
    {
        void Track(string eventName);

        void Track(string eventName, string key, string value);

        void Track(string eventName, IDictionary<string, string> values);
    }
}
