/*
 * Rewrites a parsable date string in the current culture's short date form.
 */
using System;
using System.Globalization;

namespace Lornetec.Sweeper.Engine.Cleaners.Docx
{
    internal static class Formatting
    {
        public static string FormatDate(string value)
        {
            DateTime date;
            // Parsing also follows the current culture, and text that fails to parse is returned
            // unchanged.
            if (DateTime.TryParse(value, out date))
            {
                var culture = CultureInfo.CurrentCulture;
                return date.ToString("d", culture.DateTimeFormat);
            }
            return value;
        }
    }
}
