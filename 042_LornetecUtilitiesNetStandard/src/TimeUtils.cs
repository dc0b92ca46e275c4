namespace Lornetec.Utilities.NetStandard
{
    /// <summary>
    /// Conversions between .NET times and Unix times (whole seconds since 1970-01-01 UTC).
    /// </summary>
    public static class TimeUtils
    {
        /// <summary>The UTC time <paramref name="unixTime"/> seconds after the Unix epoch.</summary>
        public static DateTime UnixTimeToDotnet(long unixTime)
        {
            return DateTime.UnixEpoch.AddSeconds(unixTime);
        }

        /// <summary>
        /// Whole seconds since the Unix epoch; a local time is converted to UTC first, the
        /// sub-second part is dropped.
        /// </summary>
        public static long AsUnixTime(this DateTime dateTime)
        {
            var utc = dateTime.Kind == DateTimeKind.Local ? dateTime.ToUniversalTime() : dateTime;
            return (utc.Ticks - DateTime.UnixEpoch.Ticks) / TimeSpan.TicksPerSecond;
        }
    }
}
