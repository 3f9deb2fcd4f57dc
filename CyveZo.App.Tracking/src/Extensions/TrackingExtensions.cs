/*
 * Flattens a string dictionary into one comma-separated line of key:value pairs, for example {a=1,
 * b=2} to "a:1,b:2".
 */
using System.Collections.Generic;
using System.Linq;

namespace CyveZo.App.Tracking.Extensions
{
    public static class TrackingExtensions
    {
        public static string GetLine(this Dictionary<string, string> dictionary)
        {
            if (dictionary == null)
            {
                // A null dictionary gives null, while an empty one gives an empty string.
                return null;
            }
            return string.Join(",", dictionary.Select(i => i.Key + ":" + i.Value));
        }
    }
}
