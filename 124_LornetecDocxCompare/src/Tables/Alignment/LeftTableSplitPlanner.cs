/*
 * Works out where left-side tables must be cut so that each piece pairs with a single right-side
 * table. Row matches are grouped per right table into spans over left-table rows. Right tables are
 * then walked in order: the first span that reaches a left table claims its id, and each later
 * span into that table gets a fresh id and a cut point from TryFindValidSplitRow. Both the split
 * plan and the table id pairs use original left row indices.
 */
using Lornetec.Docx.Compare.Preprocessing;
using Lornetec.Utilities.NetStandard.Collections;

namespace Lornetec.Docx.Compare.Tables.Alignment;

internal static class LeftTableSplitPlanner
{
    public static (SplitPlan SplitPlan, TaTableIdAlignment LeftTableIdAlignment) PlanSplits(
        TaRowAlignment rowAlignment,
        SplitBoundaries splitBoundaries)
    {
        // The result is keyed by right table id, and each list holds that right table's spans
        // ordered by first matched left row.
        var spansByLeftTable = BuildSpansByLeftTable(rowAlignment);
        var splitsByLeftTable = new DefaultDictionary<string, List<TableSplit>>();
        var matches = new List<TaTableIdMatch>();
        var stateByLeftTable = new Dictionary<string, LeftSplitState>();
        foreach (var rightTable in rowAlignment.RightTables)
        {
            var rowSpans = spansByLeftTable[rightTable.Id];

            foreach (var rowSpan in rowSpans)
            {
                var leftTableId = rowSpan.LeftTableId;
                var stateFound = stateByLeftTable.TryGetValue(leftTableId, out var state);

                var nextRowIndex = rowSpan.LastMatchedRowIndex;
                var nextState = new LeftSplitState(nextRowIndex);

                // The first span to reach a left table keeps the table's id; e.g. R1 matching rows
                // 0 to 3 of L pairs L with R1 and records row 3 as the last matched row.
                if (!stateFound)
                {
                    matches.Add(new TaTableIdMatch(leftTableId, rightTable.Id, rowSpan.MatchingTextLength));
                    stateByLeftTable[leftTableId] = nextState;
                }
                else if (TryFindValidSplitRow(state, rowSpan, splitBoundaries, out var splitRowIndex))
                {
                    // A later span into L, say rows 6 to 9 from R2, cuts L after some row in 3 to
                    // 5 and pairs the new piece with R2; if no row qualifies, the span is dropped
                    // and the state is left unchanged.
                    var newLeftTableId = UuidUtils.GenerateUuid().Value;
                    var tableSplit = new TableSplit(splitRowIndex, newLeftTableId);
                    splitsByLeftTable[leftTableId].Add(tableSplit);

                    stateByLeftTable[leftTableId] = nextState;
                    matches.Add(new TaTableIdMatch(newLeftTableId, rightTable.Id, rowSpan.MatchingTextLength));
                }
            }
        }

        var splitPlan = new SplitPlan(splitsByLeftTable);
        var leftIdAlignment = new TaTableIdAlignment(matches);

        return (splitPlan, leftIdAlignment);
    }

    private static Dictionary<string, List<LeftRowSpan>> BuildSpansByLeftTable(TaRowAlignment alignment)
    {
        // Every right table gets an entry, empty when it has no matches, so the lookup in
        // PlanSplits never misses.
        var dict = alignment.RightTables.ToDictionary(t => t.Id, _ => new List<LeftRowSpan>());

        foreach (var rightTableGroup in alignment.RowMatches.GroupBy(match => match.Right.TableId))
        {
            // Each left table gives one span holding its lowest and highest matched rows and its
            // summed match length; spans totalling under 10 characters are discarded.
            dict[rightTableGroup.Key] = rightTableGroup
                .GroupBy(r => r.Left.TableId)
                .Select(leftTableMatches => new LeftRowSpan(
                    LeftTableId: leftTableMatches.Key,
                    FirstMatchedRowIndex: leftTableMatches.Min(match => match.Left.RowIndex),
                    LastMatchedRowIndex: leftTableMatches.Max(match => match.Left.RowIndex),
                    MatchingTextLength: leftTableMatches.Sum(match => match.MatchingTextLength)
                ))
                .Where(rowSpan => rowSpan.MatchingTextLength >= 10)
                .OrderBy(rowSpan => rowSpan.FirstMatchedRowIndex)
                .ToList();
        }

        return dict;
    }

    // Each new split must start after the last row of the previous one.
    private static bool TryFindValidSplitRow(
        LeftSplitState state,
        LeftRowSpan span,
        SplitBoundaries splitBoundaries,
        out int splitRowIndex)
    {
        splitRowIndex = -1;

        // A span that overlaps or precedes the previous one cannot be separated from it.
        if (span.FirstMatchedRowIndex <= state.LastMatchedRowIndex)
            return false;

        // Rows are tried from the previous span's last row up to the row before this span starts,
        // and the first row after which CanSplitAfter allows a cut is taken, so the cut is as
        // early as possible.
        for (var start = state.LastMatchedRowIndex; start < span.FirstMatchedRowIndex; start++)
            if (splitBoundaries.CanSplitAfter(span.LeftTableId, start))
            {
                splitRowIndex = start;
                return true;
            }

        return false;
    }

    private sealed record LeftRowSpan(
        string LeftTableId,
        int FirstMatchedRowIndex,
        int LastMatchedRowIndex,
        int MatchingTextLength);

    private sealed record LeftSplitState(
        int LastMatchedRowIndex);
}
