using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.Sweeper.Engine.Cleaners.Xlsx
{
    /// <summary>
    /// Collect cell references into a compact Excel-style range string.
    ///
    /// Three-pass greedy aggregation:
    ///   1. Parse every input token to (row, col); keep malformed tokens as
    ///      a separate list, passed through verbatim (empty ones as "?").
    ///   2. Intra-column runs: contiguous rows in the same column.
    ///   3. Column-run merge: consecutive columns with an identical
    ///      (RowStart, RowEnd) pair collapse into one rectangle.
    ///
    /// Output emits `A1` for single cells and `A1:D1` / `A1:B100` for
    /// larger blocks, then any tokens that failed to parse.
    /// </summary>
    internal static class CellRefAggregator
    {
        /// <summary>
        /// Uppercase letters and digits only. Lowercase refs, '$' anchors and sheet prefixes fail
        /// the match and are passed through verbatim.
        /// </summary>
        private static readonly Regex _cellRefRegex =
            new Regex("^([A-Z]+)([0-9]+)$", RegexOptions.Compiled);

        internal static string Aggregate(IEnumerable<string> cellRefs)
        {
            List<ParsedRef> parsed = new List<ParsedRef>();
            List<string> unparseable = new List<string>();
            foreach (string cellRef in cellRefs)
            {
                ParsedRef? p = TryParse(cellRef);
                if (p.HasValue) { parsed.Add(p.Value); }
                else { unparseable.Add(string.IsNullOrEmpty(cellRef) ? "?" : cellRef); }
            }

            // Columns merge only when their runs share exactly the same (RowStart, RowEnd). For
            // example, A1:A3 and B1:B3 become A1:B3, but B1:B2 next to A1:A3 stays a separate
            // block. The final sort orders output by column first, then by row.
            List<Block> blocks = parsed
                .GroupBy(p => p.Col)                         // per-column groups
                .SelectMany(g => GroupRuns(g.Key,
                    g.Select(p => p.Row).OrderBy(r => r)))    // intra-column run lines
                .ToList()
                .GroupBy(r => (r.RowStart, r.RowEnd))         // same (RowStart, RowEnd) pairing
                .SelectMany(g => GroupColRuns(
                    g.OrderBy(r => r.Col)))                   // adjacent-column merge
                .OrderBy(b => b.ColStart).ThenBy(b => b.RowStart)
                .ToList();

            string[] aggregatedParts = blocks.Select(b =>
            {
                bool isSingleCell = b.ColStart == b.ColEnd && b.RowStart == b.RowEnd;
                return isSingleCell
                    ? $"{SheetRefs.ToColumnName(b.ColStart)}{b.RowStart}"
                    : $"{SheetRefs.ToColumnName(b.ColStart)}{b.RowStart}:{SheetRefs.ToColumnName(b.ColEnd)}{b.RowEnd}";
            }).ToArray();

            // Unparseable tokens are appended as their own entries.
            return string.Join(", ", aggregatedParts.Concat(unparseable));
        }

        // ===== helpers =====

        private readonly record struct ParsedRef(int Col, int Row);

        private readonly record struct ColRun(int Col, int RowStart, int RowEnd);

        private readonly record struct Block(int ColStart, int ColEnd, int RowStart, int RowEnd);

        private static IEnumerable<ColRun> GroupRuns(int col, IEnumerable<int> sortedRows)
            => sortedRows.GroupAdjacent(RunAdjacent).Select(g => new ColRun(col, g[0], g[g.Count - 1]));

        private static IEnumerable<Block> GroupColRuns(IEnumerable<ColRun> sortedByCol)
            => sortedByCol.GroupAdjacent((prev, curr) => curr.Col == prev.Col + 1)
                .Select(g => new Block(g[0].Col, g[g.Count - 1].Col, g[0].RowStart, g[0].RowEnd));

        private static bool RunAdjacent(int prev, int curr) => curr == prev + 1;

        private static ParsedRef? TryParse(string cellRef)
        {
            if (string.IsNullOrEmpty(cellRef)) { return null; }
            Match m = _cellRefRegex.Match(cellRef);
            if (!m.Success) { return null; }
            int col = ColumnLetterToIndex(m.Groups[1].Value);
            // Rejects row 0, and digit strings too large for int, so "A0" ends up in the
            // unparseable list rather than throwing.
            if (!int.TryParse(m.Groups[2].Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out int row) || row <= 0) { return null; }
            return new ParsedRef(col, row);
        }

        /// <summary>1-based column index (A = 1).</summary>
        private static int ColumnLetterToIndex(string letters)
        {
            int n = 0;
            foreach (char c in letters)
            {
                // Bijective base 26 with no zero digit. For example, "AB" = 1*26 + 2 = 28 and "Z"
                // = 26.
                n = n * 26 + (c - 'A' + 1);
            }
            return n;
        }
    }
}
