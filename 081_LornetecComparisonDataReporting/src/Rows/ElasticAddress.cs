/*
 * Turns an elastic spreadsheet address, read as a JSON object, into display text, and turns a
 * zero-based axis index into a spreadsheet label. LocationSummary reads the kind and sheet id,
 * then tests address shapes in a fixed order (anchor pair, cell range, column or row range, single
 * index, single cell, sheet only) and returns the first match. Small readers supply the fields,
 * with missing or non-numeric values read as 0 and a missing kind read as empty.
 */
using System;
using System.Globalization;
using System.Text;
using System.Text.Json;

#nullable enable

namespace Lornetec.ComparisonData.Reporting.Rows
{
    /// <summary>
    /// The ElasticAddress wire format, as a portable value.
    /// </summary>
    public static class ElasticAddress
    {
        /// <summary>Spreadsheet axis label for an address: 1-based column letters ('A'..'Z','AA'..) when
        /// <paramref name="horizontal"/>, else the 1-based row number.</summary>
        public static string AxisCellLabel(int index, bool horizontal)
        {
            if (!horizontal)
            {
                return (index + 1).ToString(CultureInfo.InvariantCulture);
            }

            // Bijective base 26 with no zero digit: index 0 gives A and 25 gives Z, while 26 gives
            // n=27, first digit (26%26)=A, then n=1 gives A, so AA.
            var n = index + 1;
            var sb = new StringBuilder();
            while (n > 0)
            {
                // Decrementing first maps 1..26 onto A..Z; without it, 26 would come out as BA
                // instead of Z.
                n--;
                sb.Insert(0, (char)('A' + (n % 26)));
                n /= 26;
            }
            return sb.ToString();
        }

        /// <summary>Human-readable summary of an elastic address, e.g. <c>3!2:6 - 5:10</c>.</summary>
        public static string LocationSummary(JsonElement address)
        {
            var kind = KindOf(address);
            var sheet = EncodeText(SheetIdOf(address));

            // An anchor pair wins over any kind, and zero-based indices print one-based, so rows 1
            // and 4 with columns 5 and 9 on sheet 3 give 3!2:6 - 5:10.
            if (address.TryGetProperty("startAnchor", out var startAnchor) &&
                address.TryGetProperty("endAnchor", out var endAnchor))
            {
                return $"{sheet}!{IntAt(startAnchor, "rowIndex") + 1}:{IntAt(startAnchor, "colIndex") + 1} - " +
                       $"{IntAt(endAnchor, "rowIndex") + 1}:{IntAt(endAnchor, "colIndex") + 1}";
            }

            var start = EndpointOf(address, "start");
            var end = EndpointOf(address, "end");
            if (start != null && kind == "cell-range")
            {
                return $"{sheet}!{IntAt(start.Value, "rowIndex") + 1}:{IntAt(start.Value, "colIndex") + 1} - " +
                       $"{IntAt(end!.Value, "rowIndex") + 1}:{IntAt(end.Value, "colIndex") + 1}";
            }
            // For kind column-range with start index 0 and end index 2 on sheet 3, this gives
            // 3!Col 1 - Col 3.
            if (start != null && (kind == "column-range" || kind == "row-range"))
            {
                var axis = kind == "column-range" ? "Col" : "Row";
                return $"{sheet}!{axis} {IntAt(start.Value, "index") + 1} - {axis} {IntAt(end!.Value, "index") + 1}";
            }
            if (address.TryGetProperty("index", out _))
            {
                // Any kind other than column, including an empty kind, is labelled Row.
                var axis = kind == "column" ? "Col" : "Row";
                return $"{sheet}!{axis} {IntAt(address, "index") + 1}";
            }
            if (address.TryGetProperty("rowIndex", out _))
            {
                return $"{sheet}!{IntAt(address, "rowIndex") + 1}:{IntAt(address, "colIndex") + 1}";
            }
            // With no recognised shape, a bare sheet id still yields its number; otherwise the
            // result is empty.
            return address.TryGetProperty("sheetId", out _) ? sheet : string.Empty;
        }

        /// <summary>Formats the sheet id, replacing spaces, colons and exclamation marks with underscores.</summary>
        private static string EncodeText(int sheetId)
        {
            var text = sheetId.ToString(CultureInfo.InvariantCulture);
            var sb = new StringBuilder(text.Length);
            foreach (var c in text)
            {
                switch (c)
                {
                case ' ':
                case ':':
                case '!':
                    sb.Append('_');
                    break;
                default:
                    sb.Append(c);
                    break;
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Missing or non-numeric fields read as 0, so they display as 1 after the one-based shift.
        /// </summary>
        private static int IntAt(JsonElement obj, string name) =>
            obj.TryGetProperty(name, out var v) && v.ValueKind == JsonValueKind.Number ? v.GetInt32() : 0;

        private static JsonElement? EndpointOf(JsonElement address, string name) =>
            address.TryGetProperty(name, out var v) ? v : null;

        private static string KindOf(JsonElement address) =>
            address.TryGetProperty("kind", out var v) && v.ValueKind == JsonValueKind.String ? v.GetString()! : string.Empty;

        private static int SheetIdOf(JsonElement address) =>
            address.TryGetProperty("sheetId", out var v) && v.ValueKind == JsonValueKind.Number ? v.GetInt32() : 0;
    }
}
