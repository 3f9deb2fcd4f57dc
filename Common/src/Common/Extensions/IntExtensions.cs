using System;

namespace Common.Extensions
{
    public static class IntExtensions
    {
        /// <summary>
        /// The multiple of step nearest to the value; halves go away from zero (7 to 6 and 8 to 9
        /// for step 3).
        /// </summary>
        public static int RoundToMultipleOf(this int value, int step)
        {
            return (int)Math.Round(value / (double)step, MidpointRounding.AwayFromZero) * step;
        }
    }
}
