/*
 * Pairs up the columns of two worksheets for comparison. Both sheets are reduced to
 * SimpleWorksheet form, and ListAligner matches their column lists, using ColumnMagnitude to score
 * each candidate pair. Each aligned pair is returned as a MaybePair.
 */
using Aspose.Cells;
using Lornetec.CDiff;
using Lornetec.Utilities.NetStandard.Algorithms;
using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.Xlsx.Redline.Comparison;

internal static class ColumnAligner
{
    public static IEnumerable<MaybePair> AlignColumns(Worksheet leftWorksheet, Worksheet rightWorksheet)
    {
        var a = SimpleWorksheet.From(leftWorksheet);
        var b = SimpleWorksheet.From(rightWorksheet);

        var c = ListAligner.Align(a.Columns, b.Columns, ColumnMagnitude, 50, 100);

        return c.Select(p => new MaybePair(p.Left, p.Right));
    }

    /// <summary>
    /// Scores how alike two columns are. Headers "Total" and "Totals" share 5 of 6 characters for
    /// 83; with no formulas, attributeLike is 41, which beats any value-based score, since that
    /// stays below 20.
    /// </summary>
    private static int ColumnMagnitude(SimpleColumn a, SimpleColumn b)
    {
        // Align two completely empty columns
        if (a.IsEmpty && b.IsEmpty)
            return 2;
        // Align completely empty column at lower priority
        if (a.IsEmpty || b.IsEmpty)
            return 1;

        int headerSim = LongestCommonSubstring(a.Header, b.Header);
        // Exact header match takes precedence over other attributes
        if (headerSim == 100)
            return 100;
        // Otherwise partially matching headers can still lead to match
        if (headerSim < 50)
            headerSim = 0;

        // Identical formulas score 80, below an exact header match but above any partial match.
        int formulaSim = LongestCommonSubstring(a.Formula, b.Formula);
        if (formulaSim == 100)
            return 80; // this column was probably copied and the other copy possibly removed/overwritten
        if (formulaSim < 50)
            formulaSim = 0;

        // Half of the better header or formula score, so a partial match of 50 to 99 gives 25 to
        // 49.
        int attributeLike = Math.Max(formulaSim, headerSim) / 2;

        int valueSim = a.StringValue.Length > 0 && b.StringValue.Length > 0
            ? LongestCommonSubstring(a.StringValue, b.StringValue) / 10
            : 0;

        // Intersect counts distinct shared values; 3 shared values with 5 and 4 values gives
        // 10*3/6 = 5.
        int cellCount = a.Values.Intersect(b.Values).Count();
        int valueLike = (int)(10.0 * cellCount / (1 + Math.Max(a.Values.Count, b.Values.Count)));

        int valueLikeMagnitude = valueSim + valueLike;

        return Math.Max(attributeLike, valueLikeMagnitude);
    }

    /// <summary>
    /// Length of the longest shared substring as a percentage of the longer string, rounded down.
    /// Null or empty gives 0, and equal strings give 100 without running the automaton.
    /// </summary>
    private static int LongestCommonSubstring(string? a, string? b)
    {
        if (a.IsNullOrEmpty() || b.IsNullOrEmpty())
            return 0;
        if (a == b)
            return 100;

        int len = SuffixAutomaton.RawMatchLength(a.AsSpan(), b.AsSpan());
        int longer = Math.Max(a.Length, b.Length);

        return 100 * len / longer;
    }
}
