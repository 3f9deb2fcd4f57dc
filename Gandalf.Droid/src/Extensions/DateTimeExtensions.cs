using System;

namespace Gandalf.Droid.Extensions
{
    public static class DateTimeExtensions
    {
        /// <summary>
        /// Seconds since 1970-01-01 UTC of a time given in the phone's local time.
        /// </summary>
        public static long FromLocalToUnixTime(this DateTime localTime)
        {
            return new DateTimeOffset(DateTime.SpecifyKind(localTime, DateTimeKind.Local)).ToUnixTimeSeconds();
        }
    }
}
