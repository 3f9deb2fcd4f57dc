/*
 * Packs and unpacks a 64-bit ID whose high 32 bits are seconds since 1970 UTC and whose low 32
 * bits hold version bytes major, minor, build, revision. Reads first undo a swapped-halves layout
 * that is detected by the low half falling in a timestamp range.
 */
using System;
using System.Text;

namespace CyveZo.App.HI
{
    public static class LastFittedIDUtility
    {
        public static readonly DateTime BaseReferenceTime = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        /// <summary>
        /// Zero is returned unchanged. Otherwise a low half inside the range moves to the high half
        /// and the old high half moves low.
        /// </summary>
        private static ulong SwapDWordsIfNeeded(ulong lastFittedID)
        {
            if (lastFittedID != 0)
            {
                var secondsUintFromCurrentByteArrangement = (uint)(lastFittedID & 0xffffffff);

                // if the low 32 bits are approximately a Unix timestamp between Jan 1 2013 and Jan 1 2025, then the
                // 64-bit number appears to have been generated with low and high 32-bit swapped
                var isTimestamp = secondsUintFromCurrentByteArrangement >= 1356998400 &&
                                  secondsUintFromCurrentByteArrangement <= 1735689600;

                if (isTimestamp)
                    return (lastFittedID & 0xffffffff) << 32 | (lastFittedID >> 32);
            }

            return lastFittedID;
        }

        public static uint ExtractTimestampFromLastFittedID(ulong lastFittedID)
        {
            return (uint)(SwapDWordsIfNeeded(lastFittedID) >> 32);
        }

        public static string ExtractFSWVersionFromLastFittedID(ulong lastFittedID)
        {
            var bytes = BitConverter.GetBytes((uint)(SwapDWordsIfNeeded(lastFittedID) & 0xffffffff));
            byte major = bytes[3];
            byte minor = bytes[2];
            byte build = bytes[1];
            byte revision = bytes[0];
            return $"{major}.{minor}.{build}.{revision}";
        }

        public static ulong GenerateLastFittedId(Version appVersion, DateTime timeStamp)
        {
            var timestamp = ToLastFittedIdTimeStamp(timeStamp);
            var version = ToLastFittedIdVersion(appVersion);

            // Example: version 1.2.3 gives 0x01020300, and timestamp T gives (T << 32) |
            // 0x01020300.
            return (ulong)timestamp << 32 | version;
        }

        public static uint ToLastFittedIdTimeStamp(this DateTime date)
        {
            uint unixTimestamp = 0;

            // Dates at or before 1970 UTC yield 0; Convert.ToUInt32 rounds fractional seconds and
            // throws OverflowException beyond the uint range.
            if (date > new DateTimeOffset(BaseReferenceTime))
            {
                unixTimestamp = Convert.ToUInt32((date.ToUniversalTime() - BaseReferenceTime).TotalSeconds);
            }

            return unixTimestamp;
        }

        public static DateTime ToLastFittedIdDateTime(this int timeStamp)
        {
            // Negative input gives a date before 1970, and the result is UTC.
            return BaseReferenceTime.Add(TimeSpan.FromSeconds(timeStamp));
        }

        public static uint ToLastFittedIdVersion(this Version version)
        {
            if (version == null)
            {
                return 0;
            }

            // Revision is not encoded, so it reads back as 0, and null gives 0.
            return (uint)((version.Major << 24) + (version.Minor << 16) + (version.Build << 8));
        }
    }
}
