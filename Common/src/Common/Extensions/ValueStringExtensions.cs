using System;
using System.Collections;
using System.Linq;

namespace Common.Extensions
{
    /// <summary>
    /// Renders values for log lines: byte arrays as hex ("01-A2"), other sequences as their items
    /// in brackets, null as "null".
    /// </summary>
    public static class ValueStringExtensions
    {
        public static string ToValueString(this object value)
        {
            switch (value)
            {
                case null:
                    return "null";
                case byte[] bytes:
                    return BitConverter.ToString(bytes);
                case string text:
                    return text;
                case IEnumerable items:
                    return "[" + string.Join(", ", items.Cast<object>().Select(ToValueString)) + "]";
                default:
                    return value.ToString();
            }
        }
    }
}
