using System;
using System.Linq;

namespace Lornetec.Utilities.NetFramework
{
    public static partial class Utils
    {
        /// <summary>
        /// Initials of a person's name: the first letter of each word, upper-cased, at most two (first and last word),
        /// so "jane van doe" gives "JD" and "Jane" gives "J". Blank names give an empty string.
        /// </summary>
        public static string InitialsFromName(string name)
        {
            string[] words = (name ?? string.Empty)
                .Split(new[] { ' ', '\t', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries)
                .Where(w => char.IsLetterOrDigit(w[0]))
                .ToArray();
            if (words.Length == 0)
            {
                return string.Empty;
            }
            string first = char.ToUpperInvariant(words[0][0]).ToString();
            return words.Length == 1 ? first : first + char.ToUpperInvariant(words[words.Length - 1][0]);
        }

        /// <summary>
        /// The heading of the time group a date falls in, counted in calendar days back from now: "Today",
        /// "Yesterday", "Earlier this week", "Last week", "Earlier this month", "Last month", "Older"; dates after
        /// today give "Upcoming". With <paramref name="showTimeOfDay"/> today is split into "This morning" (before
        /// noon), "This afternoon" (before 6 pm) and "This evening".
        /// </summary>
        public static string DateToTimeGroupingString(DateTime date, bool showTimeOfDay)
        {
            return DateToTimeGroupingString(date, showTimeOfDay, DateTime.Now);
        }

        internal static string DateToTimeGroupingString(DateTime date, bool showTimeOfDay, DateTime now)
        {
            DateTime day = date.Date;
            DateTime today = now.Date;
            if (day > today)
            {
                return "Upcoming";
            }
            if (day == today)
            {
                if (!showTimeOfDay)
                {
                    return "Today";
                }
                if (date.Hour < 12)
                {
                    return "This morning";
                }
                return date.Hour < 18 ? "This afternoon" : "This evening";
            }
            if (day == today.AddDays(-1))
            {
                return "Yesterday";
            }
            // Weeks start on Monday.
            DateTime startOfWeek = today.AddDays(-(((int)today.DayOfWeek + 6) % 7));
            if (day >= startOfWeek)
            {
                return "Earlier this week";
            }
            if (day >= startOfWeek.AddDays(-7))
            {
                return "Last week";
            }
            DateTime startOfMonth = new DateTime(today.Year, today.Month, 1);
            if (day >= startOfMonth)
            {
                return "Earlier this month";
            }
            if (day >= startOfMonth.AddMonths(-1))
            {
                return "Last month";
            }
            return "Older";
        }
    }
}
