/*
 * Small enum helpers: member name lookup and conversion of the underlying value to int or uint.
 */
using System;

namespace CyveZo.App.Tracking.Extensions
{
    public static class EnumExtensions
    {
        // example ExampleEnum.AAA returns "AAA"
        public static string Name(this Enum e) => Enum.GetName(e.GetType(), e);

        /// <summary>
        /// Convert.ToInt32 throws OverflowException when the value does not fit in an int, such as
        /// a uint-based member above int.MaxValue.
        /// </summary>
        public static int ToInt(this Enum value) => Convert.ToInt32(value);
        public static uint ToUInt(this Enum value) => Convert.ToUInt32(value);
    }
}
