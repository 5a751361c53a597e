/*
 * Converts between DateTime and whole seconds since the Unix epoch; GetUnixTime converts to UTC
 * and then truncates, so 1.9 seconds past the epoch gives 1.
 */
namespace ZenteNix.SystemExtensions
{
    using System;

    public static class DateTimeExtensions
    {
        public static readonly DateTime UNIX_EPOCH = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        
        public static long GetUnixTime(this DateTime instance)
        {
            return (long)(instance.ToUniversalTime() - UNIX_EPOCH).TotalSeconds;
        }

        public static DateTime FromUnixTime(long unixTime)
        {
            return UNIX_EPOCH.AddSeconds(unixTime);
        }
    }
}
