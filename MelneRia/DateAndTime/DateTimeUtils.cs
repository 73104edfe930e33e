using System;

namespace MelneRia.DateAndTime
{
    public static class DateTimeUtils
    {
        private static readonly DateTime UnixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        /// <summary>
        /// Milliseconds since 1970-01-01 UTC; a local or unspecified time is taken as local.
        /// </summary>
        public static long UnixTimestampMS(DateTime time)
        {
            return (long)(time.ToUniversalTime() - UnixEpoch).TotalMilliseconds;
        }

        public static DateTime FromMillisecondsSinceUnixEpochToLocal(long milliseconds)
        {
            return UnixEpoch.AddMilliseconds(milliseconds).ToLocalTime();
        }
    }
}
