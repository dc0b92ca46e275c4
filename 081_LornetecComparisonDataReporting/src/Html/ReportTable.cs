/*
 * Renders a list of Row records either as a bordered HTML table page or as CSV text, both with the
 * same seven columns. Both paths first go through SortedRows, which can order the rows by where
 * their status id appears in the options' tag list. BuildTable writes column widths in proportion
 * to Weights, six escaped text cells per row, and a text cell built from colored spans. ColorUtils
 * flattens each span's colors onto white. CsvLine quotes the CSV fields, and Escape encodes the
 * HTML text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Lornetec.ComparisonData.Reporting.Html
{
    public static class ReportTable
    {
        /// <summary>
        /// Each weight applies to the header at the same index. They sum to 12, so "No." gets 1/12
        /// of 100%, a non-whole number that JsNumber writes with round-trip digits, while "Text"
        /// gets 4/12.
        /// </summary>
        private static readonly int[] Weights = { 1, 1, 1, 1, 2, 2, 4 };

        /// <summary>
        /// viewType is not read, so both views get the same headers.
        /// </summary>
        private static string[] Headers(ReportViewType viewType)
        {
            var pageHeader = "Page";
            return new[] { "No.", pageHeader, "Change Type", "Content Type", "Tag", "Notes", "Text" };
        }

        /// <summary>
        /// A null or empty title falls back to "Changes Report". The title is escaped like the cell
        /// text.
        /// </summary>
        public static string Html(IReadOnlyList<Row> rows, ReportOptions options)
        {
            var sorted = SortedRows(rows, options);
            var body = BuildTable(sorted, options.ViewType);
            var title = string.IsNullOrEmpty(options.Title) ? "Changes Report" : options.Title;
            return $"<html><body><h1>{Escape(title)}</h1>{body}</body></html>";
        }

        /// <summary>
        /// The header line comes first, then one line per row, each ending in "\n".
        /// </summary>
        public static string Csv(IReadOnlyList<Row> rows, ReportOptions options)
        {
            var sorted = SortedRows(rows, options);
            var headers = Headers(options.ViewType);
            var sb = new StringBuilder();
            CsvLine(sb, headers);
            foreach (var r in sorted)
            {
                CsvLine(sb, RenderCsv(r));
            }

            return sb.ToString();
        }

        /// <summary>
        /// Without grouping, the rows keep their input order. With grouping, a row ranks by the
        /// index of its status id in OperationStatusTags. A null or unknown status gets 9999 and
        /// sorts after every listed tag. OrderBy is stable, so rows of equal rank keep their input
        /// order.
        /// </summary>
        private static List<Row> SortedRows(IReadOnlyList<Row> input, ReportOptions options)
        {
            var list = input.ToList();
            if (!options.GroupByStatus)
            {
                return list;
            }

            var order = new Dictionary<string, int>();
            for (var i = 0; i < options.OperationStatusTags.Count; i++)
            {
                // If an id appears twice in the tag list, its later index overwrites the earlier
                // one.
                order[options.OperationStatusTags[i].Id] = i;
            }

            return list
                .OrderBy(r => r.StatusId != null && order.TryGetValue(r.StatusId, out var i) ? i : 9999)
                .ToList();
        }

        /// <summary>
        /// The fields follow the Headers order. A null status label or note becomes "-", and the
        /// text segments are joined with their colors left out.
        /// </summary>
        private static string[] RenderCsv(Row r)
        {
            return new[]
            {
                // Identifier
                r.Identifier,

                // Location
                r.Location,

                // Operation Type
                r.OperationType,

                // Content type
                r.ContentType,
                r.StatusLabel ?? "-",
                r.Notes ?? "-",

                // Text
                string.Concat(r.TextSegments.Select(s => s.Text)),
            };
        }

        private static string BuildTable(List<Row> rows, ReportViewType viewType)
        {
            var headers = Headers(viewType);
            var totalWeight = Weights.Sum();

            var sb = new StringBuilder();
            sb.Append(@"<table style=""border-collapse: collapse; width: 100%;"">");
            sb.Append(@"<thead><tr>");
            for (var i = 0; i < headers.Length; i++)
            {
                // For example, a weight of 2 gives 2 / 12 * 100, about 16.67.
                var widthPercent = JsNumber.Format((double)Weights[i] / totalWeight * 100);
                sb.Append("<th style=\"border: 1px solid black; width: " + widthPercent + "%;\">");
                sb.Append(Escape(headers[i]));
                sb.Append("</th>");
            }

            sb.Append("</tr></thead>");

            sb.Append("<tbody>");
            foreach (var r in rows)
            {
                sb.Append("<tr>");
                TD(sb, r.Identifier);
                TD(sb, r.Location);
                TD(sb, r.OperationType);
                TD(sb, r.ContentType);
                TD(sb, r.StatusLabel ?? "-");
                TD(sb, r.Notes ?? "-");
                TextTd(sb, r.TextSegments);
                sb.Append("</tr>");
            }

            sb.Append("</tbody>");
            sb.Append("</table>");
            return sb.ToString();
        }

        private static void TD(StringBuilder sb, string text)
        {
            sb.Append("<td width=\"30px\" style=\"border: 1px solid black;\">");
            sb.Append(Escape(text));
            sb.Append("</td>");
        }

        /// <summary>
        /// Each segment becomes its own span, with the spans joined directly and nothing between
        /// them.
        /// </summary>
        private static void TextTd(StringBuilder sb, IReadOnlyList<TextSegment> segments)
        {
            sb.Append("<td width=\"30px\" style=\"border: 1px solid black;\">");
            foreach (var s in segments)
            {
                var span = BuildSpan(s);
                sb.Append(span);
            }

            sb.Append("</td>");
        }

        /// <summary>
        /// A null color or background becomes "transparent", which resolves to white, "rgb(255,
        /// 255, 255)". Semi-transparent colors are blended onto white before being written.
        /// </summary>
        private static string BuildSpan(TextSegment s)
        {
            var color = ColorUtils.HexToCssRgb(ColorUtils.BlendColorWithBackground(s.Color ?? "transparent", "#FFFFFF"));
            var backgroundColor = ColorUtils.HexToCssRgb(ColorUtils.BlendColorWithBackground(s.BackgroundColor ?? "transparent", "#FFFFFF"));
            var sb = new StringBuilder();
            sb.Append("<span style=\"color: " + color + "; background-color: " + backgroundColor + ";\">");
            sb.Append(Escape(s.Text));
            sb.Append("</span>");
            return sb.ToString();
        }

        /// <summary>
        /// A null or empty field is written as nothing, without quotes. Any other field is quoted
        /// with its inner quotes doubled, so a"b becomes "a""b".
        /// </summary>
        private static void CsvLine(StringBuilder sb, IReadOnlyList<string> fields)
        {
            var escaped = fields.Select(f => string.IsNullOrEmpty(f) ? string.Empty : "\"" + f.Replace("\"", "\"\"") + "\"");
            sb.Append(string.Join(",", escaped));
            sb.Append('\n');
        }

        /// <summary>
        /// Only &amp;, &lt;, &gt; and the no-break space are replaced; every other character is
        /// copied unchanged.
        /// </summary>
        private static string Escape(string s)
        {
            var sb = new StringBuilder(s.Length);
            foreach (var ch in s)
            {
                switch (ch)
                {
                    case '&': sb.Append("&amp;"); break;
                    case '<': sb.Append("&lt;"); break;
                    case '>': sb.Append("&gt;"); break;
                    case '\u00A0': sb.Append("&nbsp;"); break;
                    default: sb.Append(ch); break;
                }
            }

            return sb.ToString();
        }
    }
}
