#nullable enable

using System;
using System.Collections.Generic;
using System.Globalization;
using Lornetec.Docx.Common.Settings;
using Lornetec.Html.Model.Elements;
using Lornetec.Utilities.NetStandard.Extensions;
using log4net;

namespace Lornetec.Html.Compare.Formatting
{
    internal class HtmlListMarginFormatter
    {
        internal const string LevelAttribute = "data-level";
        internal const string MarkerColumnAttribute = "data-marker-column";
        internal const string MarkerIndentAttribute = "data-marker-indent";

        private readonly LayoutOptimisation layoutOptimisation;

        public HtmlListMarginFormatter(LayoutOptimisation layoutOptimisation)
        {
            this.layoutOptimisation = layoutOptimisation;
        }

        /// <summary>
        /// Converts a list item paragraph to a regular paragraph with a hanging indent
        /// and a <c>data-level</c> attribute holding the list level. The list marker is
        /// removed and the <c>mso-list</c> style is dropped. In
        /// <see cref="LayoutOptimisation.EmailBodyClassic"/> mode a <c>tab-stops</c>
        /// style is also added at the marker column.
        /// </summary>
        public void ConvertToStyledParagraph(HtmlParagraph paragraph)
        {
            var level = paragraph.ListMarker.Level;

            paragraph.TagNameOverride = "p";
            paragraph.Attributes[LevelAttribute] = IntAsString(level);
            paragraph.ListMarker = new NullListMarker();

            paragraph.Style.PopValue("mso-list");

            var marginLeft = paragraph.Style.GetValue("margin-left") ?? "0pt";
            paragraph.Style.PopValue("margin-left");

            // A marker column already stored on the paragraph wins over one computed from
            // margin-left, so repeated conversions keep the same column.
            var capturedMarkerColumn = paragraph.Attributes[MarkerColumnAttribute]
                ?? ResolveMarkerColumn(marginLeft, level);
            // With no stored indent the hanging indent defaults to 18pt.
            var markerIndent = paragraph.Attributes[MarkerIndentAttribute] ?? "18pt";

            paragraph.Style.AddValue("margin-left", capturedMarkerColumn);
            paragraph.Style.AddValue("text-indent", "-" + markerIndent);

            if (layoutOptimisation == LayoutOptimisation.EmailBodyClassic)
            {
                paragraph.Style.AddValue("tab-stops", "list " + capturedMarkerColumn);
            }
        }

        private static string ResolveMarkerColumn(string marginLeftValue, int level)
        {
            // Each list level is assumed to add 48px of indent. At level 2 with margin-left 10pt
            // this gives 10 + 96 × 0.75 = 82pt.
            const double ruleOfThumb = 48;
            double tabOffset = level * ruleOfThumb;

            if (!TryParseMarginToPt(marginLeftValue, out var marginPt))
            {
                // Margins in units not listed here are passed to the browser as a calc()
                // expression rather than converted.
                return $"calc({marginLeftValue} + {tabOffset}px)";
            }

            return FormatPt(marginPt + (tabOffset * 0.75));
        }

        private static string IntAsString(int value)
        {
            return value.ToString(CultureInfo.InvariantCulture);
        }

        private static string FormatPt(double value)
        {
            return value.ToString(CultureInfo.InvariantCulture) + "pt";
        }

        internal static bool IsLevelDefaultColumn(string column, int level)
        {
            if (column == null || !TryParseMarginToPt(column, out var points))
            {
                return false;
            }

            // Matches the default column for both a 48px and a 40px per-level step, within 1pt;
            // level 2 accepts about 72pt or 60pt.
            return ApproxEquals(points, level * 48 * 0.75)
                || ApproxEquals(points, level * 40 * 0.75);
        }

        private static bool ApproxEquals(double a, double b)
        {
            return Math.Abs(a - b) <= 1;
        }

        /// <summary>
        /// Converts a styled paragraph back to a list item. Strips the
        /// margin-left, text-indent, and tab-stops styles. The original `mso-list`
        /// value was already popped during the previous conversion and only the
        /// <c>data-level</c> attribute needed to round-trip the level information.
        /// </summary>
        public void ConvertToListItem(HtmlParagraph paragraph)
        {
            paragraph.Style.PopValue("margin-left");
            paragraph.Style.PopValue("text-indent");
            paragraph.Style.PopValue("tab-stops");

            // The data-level attribute is left in place so the list level survives the round trip.
            paragraph.TagNameOverride = "li";
        }

        /// <summary>
        /// Converts a styled paragraph back to a plain paragraph for accepted deletions.
        /// Strips margin-left, text-indent, tab-stops, and removes the data-level attribute.
        /// </summary>
        public static void ConvertToPlainParagraph(HtmlParagraph paragraph)
        {
            paragraph.Style.PopValue("margin-left");
            paragraph.Style.PopValue("text-indent");
            paragraph.Style.PopValue("tab-stops");
            paragraph.Attributes.Remove(LevelAttribute);

            paragraph.TagNameOverride = "p";
        }

        private static readonly (string Suffix, double PointsPerUnit)[] marginUnitConversions =
        [
            ("pt", 1.0),
            ("px", 0.75),
            ("cm", 28.35),
            ("mm", 2.835),
            ("in", 72.0),
            ("pc", 12.0),
            ("pi", 12.0),
        ];

        internal static bool TryParseMarginToPt(string marginValue, out double points)
        {
            points = 0.0;

            // A null or empty margin counts as 0pt and succeeds.
            if (string.IsNullOrEmpty(marginValue))
            {
                return true;
            }

            var trimmed = marginValue.Trim().ToLowerInvariant();

            foreach (var (suffix, factor) in marginUnitConversions)
            {
                // Suffixes are tested in table order and the first match wins, so a unit must not
                // end with another unit listed before it.
                if (!trimmed.EndsWith(suffix, StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }

                if (!double.TryParse(
                        trimmed.AsSpan(0, trimmed.Length - suffix.Length),
                        NumberStyles.Float,
                        CultureInfo.InvariantCulture,
                        out var number))
                {
                    return false;
                }

                points = number * factor;
                return true;
            }

            // No recognised unit and not zero → bail. Values with a unit
            // not listed above (calc(), var(), em, %) get a calc(X + Npx)
            // output that defers to the browser.
            return double.TryParse(
                       trimmed,
                       NumberStyles.Float,
                       CultureInfo.InvariantCulture,
                       out var value) && value == 0;
        }
    }
}
