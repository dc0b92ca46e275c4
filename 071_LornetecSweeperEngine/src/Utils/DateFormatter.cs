using System;
using System.Globalization;

namespace Lornetec.Sweeper.Engine.Utils
{
    /// <summary>
    /// Shows document dates (xsd:dateTime text, UTC unless it says otherwise) as local time in the
    /// configured time zone, written the way the configured culture writes dates. Text that is not
    /// a date comes back unchanged.
    /// </summary>
    internal sealed class DateFormatter : IDateFormatter
    {
        private readonly CultureInfo _culture;
        private readonly TimeZoneInfo _timeZone;

        public DateFormatter(CultureInfo culture, TimeZoneInfo timeZone)
        {
            _culture = culture;
            _timeZone = timeZone;
        }

        public string FormatDate(string value)
        {
            if (string.IsNullOrWhiteSpace(value)
                || !DateTimeOffset.TryParse(value.Trim(), CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out var date))
            {
                return value;
            }

            return TimeZoneInfo.ConvertTime(date, _timeZone).ToString("g", _culture);
        }
    }
}
