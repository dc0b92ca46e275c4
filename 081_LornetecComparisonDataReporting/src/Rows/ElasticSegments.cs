/*
 * Turns one spreadsheet token into the ordered text segments of a report row, choosing the layout
 * by the token's kind. Cell and cell-range tokens get formula sub-operation text first, then, if
 * location is wanted, a spacer and a de-emphasized address label. Whole rows and columns get a
 * bracketed 1-based header. Row or column ranges get one de-emphasized bracketed line with a
 * count. Worksheet-label tokens get only sub-operation text. Address fields are read from the
 * token's JSON through GetInt and AddressKind, which give 0 or null when a property is absent or
 * of the wrong JSON type.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Text.Json;
using Lornetec.ComparisonData.Reporting.Model;

namespace Lornetec.ComparisonData.Reporting.Rows
{
    /// <summary>
    /// Spreadsheet-specific segment builders used by the table rows builder.
    /// Each builder produces an ordered list of segments for one token.
    /// </summary>
    public static class ElasticSegments
    {
        public static List<TextSegment> Build(
            ReportToken token,
            ReportOperation operation,
            SubOperationSegments subOps,
            bool includeLocation,
            TextSegment style)
        {
            // The token must carry an address, because reading Value on an empty address throws;
            // InlineRowBuilder only calls Build after checking HasAddress.
            var address = token.Address!.Value;
            var output = new List<TextSegment>();

            switch (token.Kind)
            {
                case "elastic-cell":
                    // The label is passed as a delegate, so the address string is only built when
                    // includeLocation asks for it.
                    AppendUneditedActiveTokenDetail(output, operation, token, subOps, includeLocation, () => AddressDetail(address));
                    return output;
                case "elastic-cell-range":
                    AppendUneditedActiveTokenDetail(output, operation, token, subOps, includeLocation, () => CellRangeDetail(address));
                    return output;
                case "elastic-vector-range":
                {
                    var vectorStart = address.GetProperty("start");
                    var vectorEnd = address.GetProperty("end");
                    // Both ends are inclusive: start index 2 and end index 5 give a count of 4.
                    var vectorCount = GetInt(vectorEnd, "index") - GetInt(vectorStart, "index") + 1;
                    var isRowRange = AddressKind(address) == "row-range";
                    var vectorType = isRowRange ? "Rows" : "Columns";
                    // The axis flag follows AddressDetail, which passes true for column indexes
                    // and false for row indexes, so row ranges label with false.
                    var vectorAxis = !isRowRange;
                    // The " | " prefix is only added with location, giving for example "[Rows |
                    // <start>:<end>] (4)" or, without it, "[Rows <start>:<end>] (4)".
                    var vectorDetail = (includeLocation ? " | " : string.Empty)
                        + ElasticAddress.AxisCellLabel(GetInt(vectorStart, "index"), vectorAxis)
                        + ":"
                        + ElasticAddress.AxisCellLabel(GetInt(vectorEnd, "index"), vectorAxis);
                    output.Add(TextSegment(string.Format("[{0} {1}] ({2})", vectorType, vectorDetail, vectorCount), style, isDeemphasized: true));
                    return output;
                }
                case "elastic-row":
                    AppendRowColumnHeaderRow(output, address, style, "Row", includeLocation);
                    return output;
                case "elastic-column":
                    AppendRowColumnHeaderRow(output, address, style, "Column", includeLocation);
                    return output;
                case "worksheet":
                    // A worksheet token yields one empty segment that only carries the style.
                    output.Add(TextSegment(string.Empty, style));
                    return output;
                case "worksheet-label":
                    output.AddRange(ActiveSubOperationSegments(operation, subOps));
                    return output;
                default:
                    // Unknown kinds produce an empty list, so the token adds nothing to the row.
                    return output;
            }
        }

        /// <summary>
        /// Add an unedited active-token header, followed by a second header
        /// row containing the symbol and active address/range detail. A
        /// single-cell header and a named-range header share the same row
        /// layout; named ranges just use a range address and plural "Cells" count.
        /// </summary>
        private static void AppendUneditedActiveTokenDetail(
            List<TextSegment> output,
            ReportOperation operation,
            ReportToken token,
            SubOperationSegments subOps,
            bool includeLocation,
            System.Func<string> label)
        {
            // Only formula modifications show sub-operation text here; other operation kinds get
            // just the location detail, and with no location the output stays empty.
            if (operation.Kind == "formula-modification")
            {
                output.AddRange(ActiveSubOperationSegments(operation, subOps));
            }

            if (includeLocation)
            {
                output.Add(StructuredSpacer());
                // A null style falls back to black on white in TextSegment.
                output.Add(TextSegment(label(), style: null, isDeemphasized: true));
            }
        }

        private static string AddressDetail(JsonElement address)
        {
            // Any address kind other than "cell" is labelled by its start corner, so a range shows
            // only its top-left cell here.
            var cell = AddressKind(address) == "cell" ? address : address.GetProperty("start");
            return " | "
                + ElasticAddress.AxisCellLabel(GetInt(cell, "colIndex"), true)
                + ElasticAddress.AxisCellLabel(GetInt(cell, "rowIndex"), false);
        }

        private static string CellRangeDetail(JsonElement address)
        {
            var rangeStart = address.GetProperty("start");
            var rangeEnd = address.GetProperty("end");
            // Width times height, both inclusive: start (col 1, row 2) to end (col 3, row 5) gives
            // 3 × 4 = 12 Cells.
            var cellCount = (GetInt(rangeEnd, "colIndex") - GetInt(rangeStart, "colIndex") + 1)
                * (GetInt(rangeEnd, "rowIndex") - GetInt(rangeStart, "rowIndex") + 1);
            var startLabel = ElasticAddress.AxisCellLabel(GetInt(rangeStart, "colIndex"), true)
                + ElasticAddress.AxisCellLabel(GetInt(rangeStart, "rowIndex"), false);
            var endLabel = ElasticAddress.AxisCellLabel(GetInt(rangeEnd, "colIndex"), true)
                + ElasticAddress.AxisCellLabel(GetInt(rangeEnd, "rowIndex"), false);
            return string.Format(" | {0}:{1} ({2} Cells)", startLabel, endLabel, cellCount);
        }

        /// <summary>
        /// Row/column header row layout: "[Row 1]" or "[Column 1]".
        /// </summary>
        private static void AppendRowColumnHeaderRow(
            List<TextSegment> output,
            JsonElement address,
            TextSegment style,
            string kind,
            bool includeLocation)
        {
            // A missing index reads as 0 and is shown as "[Row 1]".
            var index = GetInt(address, "index");
            // address.index is 0-based; label should be 1-based.
            output.Add(TextSegment("[" + kind + " " + (index + 1).ToString(CultureInfo.InvariantCulture) + "]", style));
            if (includeLocation)
            {
                output.Add(StructuredSpacer());
                // The empty de-emphasized segment fills the detail slot, so row and column headers
                // keep the same three-row shape as cell headers.
                output.Add(TextSegment(string.Empty, style: null, isDeemphasized: true));
            }
        }

        private static List<TextSegment> ActiveSubOperationSegments(ReportOperation operation, SubOperationSegments subOps)
        {
            // Other operation kinds have no active sub-operation text and get an empty list.
            if (operation.Kind != "formula-modification" && operation.Kind != "sheet-label-modification")
            {
                return new List<TextSegment>();
            }

            // A null sub-operation list is treated as empty before it is passed to
            // ForSubOperations.
            var subOperations = operation.SubOperations ?? new List<ReportSubOperation>();
            var parts = subOps.ForSubOperations(operation.Kind, subOperations);
            if (operation.Kind == "formula-modification")
            {
                // Formula text beginning with "=" is wrapped in two plain backtick segments, one
                // before the first part and one after the last.
                if (parts.Count > 0 && parts[0].Text.StartsWith("=", System.StringComparison.Ordinal))
                {
                    var quoted = new List<TextSegment> { InlineBacktick() };
                    quoted.AddRange(parts);
                    quoted.Add(InlineBacktick());
                    parts = quoted;
                }

                foreach (var part in parts)
                {
                    // This sets the font on the segment objects returned by ForSubOperations, and
                    // on the added backticks as well.
                    part.FontFamily = "Monospace";
                }
            }

            return parts;
        }

        private static TextSegment InlineBacktick() => new() { Color = "black", BackgroundColor = "white", Text = "`" };

        /// <summary>
        /// Returns null when the address is null, has no "kind" property, or that property is not a
        /// JSON string.
        /// </summary>
        private static string? AddressKind(JsonElement? address)
            => address != null && address.Value.TryGetProperty("kind", out var value) && value.ValueKind == JsonValueKind.String
                ? value.GetString()
                : null;

        /// <summary>
        /// Returns 0 when the property is absent or not a JSON number; a number that does not fit
        /// an Int32 makes GetInt32 throw.
        /// </summary>
        private static int GetInt(JsonElement? element, string name)
            => element != null && element.Value.TryGetProperty(name, out var value) && value.ValueKind == JsonValueKind.Number
                ? value.GetInt32()
                : 0;

        /// <summary>
        /// Colours default to black on white, and underline and strikethrough are copied from the
        /// style. IsDeemphasized is set to null rather than false when the flag is off.
        /// </summary>
        private static TextSegment TextSegment(string text, TextSegment? style, bool isDeemphasized = false)
            => new()
            {
                Color = style?.Color ?? "black",
                BackgroundColor = style?.BackgroundColor ?? "white",
                Underline = style?.Underline,
                Strikethrough = style?.Strikethrough,
                Text = text,
                IsDeemphasized = isDeemphasized ? true : null
            };

        /// <summary>
        /// Structured 3-row header spacer: two blank lines inside one inline
        /// text segment. Renderers keep this inline so adjacent de-emphasized
        /// detail aligns with sibling active sub-operation text.
        /// </summary>
        private static TextSegment StructuredSpacer() => new() { Color = "black", BackgroundColor = "white", Text = "\n\n" };
    }
}
