/*
 * Turns a DateTime, bound as the first value of a multi-binding, into a localized relative label:
 * within the last minute, within the last hour, today, yesterday, or a number of days. Convert
 * measures against the local clock, and Format takes now as a parameter. Conversion back is not
 * supported.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Lornetec.CompareTool.CompareSelector.RecentDocuments
{
    public class TimeAgoConverter: IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // An empty value list, or a first value that is not a DateTime, yields an empty label.
            if (values.Length == 0 || !(values[0] is DateTime createAt))
            {
                return string.Empty;
            }

            return Format(createAt, DateTime.Now);
        }

        internal static string Format(DateTime dateTime, DateTime now)
        {
            CultureInfo culture = CultureInfo.CurrentCulture;
            // A dateTime in the future gives a negative delta, which passes the first check and
            // reads as within the last minute.
            TimeSpan delta = now - dateTime;

            // Ordering matters: the minute and hour checks run before the calendar-date checks,
            // so a time forty minutes ago that crosses midnight still reads as within the last
            // hour.
            if (delta <= TimeSpan.FromSeconds(60))
            {
                return Lornetec.Culture.CompareSelector.TimeAgo_WithinLastMinute;
            }
            if (delta < TimeSpan.FromHours(1))
            {
                return Lornetec.Culture.CompareSelector.TimeAgo_WithinLastHour;
            }
            if (dateTime.Date == now.Date)
            {
                return Lornetec.Culture.CompareSelector.TimeAgo_Today;
            }
            if (dateTime.Date == now.Date.AddDays(-1))
            {
                return Lornetec.Culture.CompareSelector.TimeAgo_Yesterday;
            }

            // Up to a week, partial days round up; beyond a week they are dropped. Example: Monday
            // 22:00 seen on Wednesday 10:00 is 1.5 days and not yesterday by date, so it shows 2,
            // while a gap of 10.5 days shows 10.
            int daysAgo = delta <= TimeSpan.FromDays(7) ? (int)Math.Ceiling(delta.TotalDays) : delta.Days;
            return FormatDaysAgoCompositeChecked(culture, Lornetec.Culture.CompareSelector.TimeAgo_DaysAgoFormat, daysAgo);
        }

        private static string FormatDaysAgoCompositeChecked(CultureInfo culture, string format, int days)
        {
            try
            {
                return string.Format(culture, format, days);
            }
            catch (FormatException)
            {
                // A localized format string that string.Format rejects falls back to the bare
                // number, so the cell still shows something.
                return days.ToString(culture);
            }
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
