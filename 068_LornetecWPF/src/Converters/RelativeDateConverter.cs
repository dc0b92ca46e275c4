/*
 * Turns a DateTime into relative text such as "just now", "3 days ago" or "2 weeks ago". It
 * measures against the current clock or a pinned time, can add the clock time, and capitalizes as
 * configured. Convert checks the input type, asks getStringFromDate for the phrase, then applies
 * the capitalization mode. Failures are published and yield null, and the conversion is one-way.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Data;
using Lornetec.ExceptionHandling;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.WPF.Converters
{
    [ValueConversion(typeof(DateTime), typeof(string))]
    public class RelativeDateConverter : IValueConverter
    {
        private Capitalization capitalization_;
        private bool includeTime_;

        /// <summary>
        /// When set, replaces DateTime.Now as the reference time so output is repeatable; the
        /// default constructor leaves it null.
        /// </summary>
        private readonly DateTime? fixedNow_;

        [DefaultValue(Capitalization.First)]
        public Capitalization CapitalizationMode
        {
            get => capitalization_;
            set => capitalization_ = value;
        }

        [DefaultValue(false)]
        public bool IncludeTime
        {
            get => includeTime_;
            set => includeTime_ = value;
        }

        public RelativeDateConverter()
        {
            CapitalizationMode = Capitalization.First;
            IncludeTime = false;
        }

        public RelativeDateConverter(DateTime? fixedNowValue):
            this()
        {
            fixedNow_ = fixedNowValue;
        }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                if (!(value is DateTime))
                {
                    return null;
                }
                DateTime someDate = (DateTime)value;

                // http://stackoverflow.com/a/1772107/287089
                string dateString = IncludeTime ? $" at {someDate:h:mm tt}" : "";
                // The time suffix is appended only in the future, just now, minutes, hours,
                // same-day and yesterday cases; the day, week, month and full-date results carry
                // none.
                string result = getStringFromDate(someDate, dateString, fixedNow_);
                switch (CapitalizationMode)
                {
                case Capitalization.First:
                    // The phrase is never empty, so the first character always exists; e.g.
                    // "yesterday" becomes "Yesterday".
                    result = result.Substring(0, 1).ToUpperInvariant() + result.Substring(1);
                    break;
                case Capitalization.TitleCase:
                    result = result.ToTitleCase();
                    break;
                case Capitalization.None:
                    break;
                default:
                    Assert.That(false, "Unknown CapitalizationMode.");
                    break;
                }
                return result;
            }
            catch (Exception ex)
            {
                // Any failure is handed to the shared exception publisher and null is returned, so
                // the bound element shows nothing.
                ExceptionsPubSub.Instance.RequestHandling(ex);
                return null;
            }
        }

        private static string getStringFromDate(DateTime someDate, string dateString, DateTime? now = null)
        {
            DateTime currentNow = now ?? DateTime.Now;
            TimeSpan ts = currentNow - someDate;
            // Truncation and integer division floor each unit: 150 s gives 2 minutes, and a date
            // 0.5 s ahead truncates to 0 and reads "just now".
            int seconds = (int) ts.TotalSeconds;
            int minutes = seconds/60;
            int hours = minutes/60;

            if (seconds < 0)
            {
                return "in the future" + dateString;
            }
            if (seconds < 60)
            {
                return "just now" + dateString;
            }
            if (minutes < 60)
            {
                return $"{minutes} {(minutes == 1 ? "minute" : "minutes")} ago" + dateString;
            }
            if (hours < 12)
            {
                return $"{hours} {(hours == 1 ? "hour" : "hours")} ago" + dateString;
            }
            DateTime me = someDate.Date;
            DateTime theNow = currentNow.Date;
            // Same day.
            if (me == theNow)
            {
                // Reached only for 12 or more hours on the same calendar day, e.g. 09:00 seen at
                // 23:00 reads "14 hours ago".
                return $"{hours} {(hours == 1 ? "hour" : "hours")} ago" + dateString;
            }
            // Before today.
            if (me == theNow - TimeSpan.FromDays(1))
            {
                return "yesterday" + dateString;
            }
            // Here me is at least two days back, so the first x that fits is the exact day count,
            // e.g. 3 days gives "3 days ago".
            if (me >= theNow - TimeSpan.FromDays(7))
            {
                for (int x = 2; x <= 7; x++)
                {
                    if (me >= theNow - TimeSpan.FromDays(x))
                    {
                        return $"{x} days ago";
                    }
                }
            }
            // Spans of 8–14 days read "2 weeks ago", 15–21 read "3 weeks ago" and 22–28 read "4
            // weeks ago".
            if (me >= (theNow - TimeSpan.FromDays(28)))
            {
                for (int x = 2; x <= 4; x++)
                {
                    if (me >= theNow - TimeSpan.FromDays(7*x))
                    {
                        return $"{x} weeks ago";
                    }
                }
            }
            if (me >= (theNow.AddMonths(-12)))
            {
                for (int x = 1; x <= 3; x++)
                {
                    // Less than two months back reads "1 month ago", less than three "2 months
                    // ago", less than four "3 months ago"; older dates within the year fall
                    // through to the full date.
                    if (me > theNow.AddMonths(-(x + 1)))
                    {
                        return $"{x} {(x == 1 ? "month" : "months")} ago";
                    }
                }
            }

            // Gave up on friendly strings.
            return $"{someDate:MMMM dd, yyyy}";
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        // ReSharper disable InconsistentNaming
        public enum Capitalization
        {
            None = 0,
            First = 1,
            TitleCase = 2
        }
    }
    // ReSharper restore InconsistentNaming
}
