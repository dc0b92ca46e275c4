using Lornetec.Xlsx.ChangeList.Events;

namespace Lornetec.Xlsx.ChangeList.Transforms;

/// <summary>
/// Folds runs of neighbouring events of one kind into a single event: consecutive inserted or
/// deleted rows (or columns) become one span, and modified cells side by side on a row become one
/// range. Formula events and formula details are kept as recorded, since formula details are looked
/// up by each event's first cell.
/// </summary>
public static class AggregationTransform
{
    public static WorksheetEventRegistry Run(WorksheetEventRegistry registry)
    {
        var events = new List<WorksheetEvent>();
        foreach (var current in registry.Events)
        {
            if (events.Count > 0 && TryMerge(events[^1], current) is { } merged)
            {
                events[^1] = merged;
            }
            else
            {
                events.Add(current);
            }
        }

        return new WorksheetEventRegistry
        {
            Events = events,
            Formulas = new Dictionary<EditScope.CellRef, FormulaDetails>(registry.Formulas)
        };
    }

    private static WorksheetEvent? TryMerge(WorksheetEvent previous, WorksheetEvent current)
    {
        return (previous, current) switch
        {
            (WorksheetEvent.InsertSpan p, WorksheetEvent.InsertSpan c) when Follows(p.Span, c.Span) =>
                new WorksheetEvent.InsertSpan(Extend(p.Span, c.Span)),
            (WorksheetEvent.DeleteSpan p, WorksheetEvent.DeleteSpan c) when Follows(p.Span, c.Span) =>
                new WorksheetEvent.DeleteSpan(Extend(p.Span, c.Span)),
            (WorksheetEvent.ModifyData p, WorksheetEvent.ModifyData c) when FollowsOnRow(p.Range, c.Range) =>
                new WorksheetEvent.ModifyData(p.Range with { Width = p.Range.Width + c.Range.Width }),
            _ => null
        };
    }

    /// <summary>
    /// Both spans run along the same axis and the second starts where the first ends.
    /// </summary>
    private static bool Follows(EditScope.Span first, EditScope.Span second) =>
        first.GetType() == second.GetType() && first.To == second.From;

    private static EditScope.Span Extend(EditScope.Span first, EditScope.Span second) =>
        first with { Size = first.Size + second.Size };

    /// <summary>
    /// Both ranges are one row high on the same row, and the second starts in the column after the
    /// first ends.
    /// </summary>
    private static bool FollowsOnRow(EditScope.Range first, EditScope.Range second) =>
        first.Height == 1 && second.Height == 1
        && first.From.Row == second.From.Row
        && first.From.Col + (int)first.Width == second.From.Col;
}
