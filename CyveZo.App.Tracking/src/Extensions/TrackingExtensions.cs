using System.Collections.Generic;
using System.Linq;

namespace CyveZo.App.Tracking.Extensions
{
    public static class TrackingExtensions
    {
        public static string GetLine(this Dictionary<string, string> d)
        {
            // Returns null, not an empty string, when the dictionary is null.
            if (d == null)
            {
                return null;
            }
            // {a=1, b=2} gives "a:1,b:2". Keys and values are not escaped.
            return string.Join(",", d.Select(i => i.Key + ":" + i.Value));
        }
    }
}
