/*
 * Pairs rows of the left tables with rows of the right tables by their text. All rows on each side
 * are flattened, in table order, into one list of table id, row index and row text. The string
 * matcher runs over those texts, and its edges are mapped back to row references by index.
 */
using Lornetec.BipartiteMatching.Algorithms;
using Lornetec.Docx.Schema;
using Lornetec.Xml;

namespace Lornetec.Docx.Compare.Tables.Alignment;


internal static class RowMatcher
{
    public static List<TaRowMatch> MatchRows(
        IReadOnlyList<TaBodyTable> leftTables,
        IReadOnlyList<TaBodyTable> rightTables)
    {
        var leftRowRefs = LoadRowRefs(leftTables);
        var rightRowRefs = LoadRowRefs(rightTables);

        return StringDiffMatching.FindMaximalNonCrossingMatching(
                leftRowRefs.Select(row => row.RowText),
                rightRowRefs.Select(row => row.RowText))
            .Where(static edge =>
            {
                // A match must exceed the larger of 3 characters and a fifth of the shorter row's
                // text; e.g. rows of 40 and 100 characters need more than 8, and rows of 10 and 50
                // need more than 3.
                var minLen = System.Math.Min(edge.LeftTextLen, edge.RightTextLen);
                var minMeaningfulMatch = System.Math.Max(3, minLen * 0.2f);
                return edge.MatchingTextLen > minMeaningfulMatch;
            })
            .Select(edge => new TaRowMatch(
                leftRowRefs[edge.LeftIndex],
                rightRowRefs[edge.RightIndex],
                edge.MatchingTextLen))
            .ToList();
    }

    private static List<TaRowRef> LoadRowRefs(IEnumerable<TaBodyTable> tables)
    {
        var rows = new List<TaRowRef>();

        foreach (var table in tables)
        {
            var tableRows = table.Table.Elements(XNames.W.tr)
                .ToList()
                .Select((t, rowIndex) => new TaRowRef(table.Id, rowIndex, TableTextExtractor.ExtractRowText(t)));

            rows.AddRange(tableRows);
        }

        return rows;
    }
}
