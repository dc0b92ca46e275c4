namespace Lornetec.Utilities.NetStandard.Algorithms;

/// <summary>
/// Sweeps a line across ranges, reporting where each range starts and ends.
/// </summary>
public static class Scanline
{
    /// <summary>
    /// A range start or end at Position; ItemIndex is the item's index in the swept list.
    /// </summary>
    public readonly record struct ScanEvent<TPosition>(TPosition Position, int ItemIndex, bool IsRangeStart);

    /// <summary>
    /// Start and end events of every item's range, ordered by position. At an equal position ends
    /// come before starts, so ranges that only touch are never open together; otherwise the item
    /// order is kept.
    /// </summary>
    public static IEnumerable<ScanEvent<TPosition>> ScanEvents<T, TPosition>(IReadOnlyList<T> items,
        Func<T, TPosition> start, Func<T, TPosition> end)
    {
        var events = new List<ScanEvent<TPosition>>(items.Count * 2);
        for (var i = 0; i < items.Count; i++)
        {
            events.Add(new ScanEvent<TPosition>(start(items[i]), i, true));
            events.Add(new ScanEvent<TPosition>(end(items[i]), i, false));
        }

        return events
            .OrderBy(e => e.Position, Comparer<TPosition>.Default)
            .ThenBy(e => e.IsRangeStart ? 1 : 0)
            .ToList();
    }
}
