using System;

namespace LorbeTec
{
    /// <summary>
    /// Seconds since 1970-01-01 UTC to and from DateTime.
    /// </summary>
    public static class UnixTime
    {
        static readonly DateTime Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        public static DateTime FromUnixTime(long seconds)
        {
            return Epoch.AddSeconds(seconds);
        }

        public static long ToUnixTime(DateTime time)
        {
            return (long)(time.ToUniversalTime() - Epoch).TotalSeconds;
        }

        public static int ToUnixTimeInt(DateTime time)
        {
            return (int)ToUnixTime(time);
        }
    }
}
