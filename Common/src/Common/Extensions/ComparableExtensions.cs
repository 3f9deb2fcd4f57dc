using System;

namespace Common.Extensions
{
    public static class ComparableExtensions
    {
        /// <summary>
        /// The value limited to the range from min to max.
        /// </summary>
        public static T Clamp<T>(this T value, T min, T max) where T : IComparable<T>
        {
            if (value.CompareTo(min) < 0)
            {
                return min;
            }
            return value.CompareTo(max) > 0 ? max : value;
        }
    }
}
