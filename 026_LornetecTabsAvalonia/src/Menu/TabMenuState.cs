/*
 * Keeps the flattened, query-filtered row list for a tab menu, with open items first and then
 * recently closed entries. Changing Query, OpenExpanded or ClosedExpanded, or calling Refresh,
 * rebuilds the whole list and raises RowsChanged. A collapsed section still counts its matches, so
 * OpenCount and ClosedCount can label a section header even when it has no rows. HighlightedIndex
 * points into Rows and is reset or carried over on each rebuild by ResolveHighlight.
 */
namespace Lornetec.Tabs.Avalonia.Menu;

/// <summary>
/// Pure state model available regardless of Avalonia UI host lifetime.
/// </summary>
public sealed class TabMenuState
{
    private readonly System.Collections.IList _openItems;
    private readonly IRecentlyClosedTabs _closed;
    private readonly ITabMenuInfoProvider _provider;
    /// <summary>
    /// Injected clock so time texts are computed against one "now" per rebuild; relativeTime
    /// defaults to RelativeTime.Format.
    /// </summary>
    private readonly Func<DateTimeOffset> _now;
    private readonly Func<DateTimeOffset, DateTimeOffset, string> _relativeTime;
    private readonly List<TabMenuRow> _rows = [];
    private string _query = string.Empty;
    private bool _openExpanded = true;
    private bool _closedExpanded = true;

    /// <summary>
    /// Settable without bounds checks; Highlighted turns any out-of-range value into null.
    /// </summary>
    public int HighlightedIndex { get; set; } = -1;

    public TabMenuState(
        System.Collections.IList openItems,
        IRecentlyClosedTabs closed,
        ITabMenuInfoProvider provider,
        Func<DateTimeOffset> now,
        Func<DateTimeOffset, DateTimeOffset, string>? relativeTime = null)
    {
        _openItems = openItems;
        _closed = closed;
        _provider = provider;
        _now = now;
        _relativeTime = relativeTime ?? Menu.RelativeTime.Format;
        // Rows are ready right after construction; no RowsChanged handler can be attached yet at
        // this point.
        Rebuild(null);
    }

    public IReadOnlyList<TabMenuRow> Rows => _rows;

    public string Query
    {
        get => _query;
        set
        {
            // Null is treated as empty, and assigning an equal value skips the rebuild.
            var normalized = value ?? string.Empty;
            if (_query == normalized)
                return;
            _query = normalized;
            Rebuild(null);
        }
    }

    public bool OpenExpanded
    {
        get => _openExpanded;
        set
        {
            if (_openExpanded == value)
                return;
            _openExpanded = value;
            Rebuild(null);
        }
    }

    public bool ClosedExpanded
    {
        get => _closedExpanded;
        set
        {
            if (_closedExpanded == value)
                return;
            _closedExpanded = value;
            Rebuild(null);
        }
    }

    /// <summary>
    /// Counts of matching items, collected even for a collapsed section; OpenTotal and ClosedTotal
    /// are the unfiltered sizes.
    /// </summary>
    public int OpenCount { get; private set; }
    public int ClosedCount { get; private set; }
    public int OpenTotal => _openItems.Count;
    public int ClosedTotal => _closed.Entries.Count;
    public TabMenuRow? Highlighted =>
        HighlightedIndex < 0 || HighlightedIndex >= _rows.Count ? null : _rows[HighlightedIndex];

    public event EventHandler? RowsChanged;

    /// <summary>
    /// With nothing highlighted any delta lands on the first row; otherwise the result is clamped,
    /// so with 5 rows, index 3 plus 4 gives 7, clamped to 4.
    /// </summary>
    public void MoveHighlight(int delta)
    {
        if (_rows.Count == 0)
        {
            HighlightedIndex = -1;
            return;
        }

        var next = HighlightedIndex < 0 ? 0 : HighlightedIndex + delta;
        HighlightedIndex = Math.Clamp(next, 0, _rows.Count - 1);
    }

    /// <summary>
    /// Passes the current highlighted item so it stays highlighted if it is still listed.
    /// </summary>
    public void Refresh() =>
        Rebuild(Highlighted?.Item);

    private void Rebuild(object? keepHighlightedItem)
    {
        _rows.Clear();
        var now = _now();
        OpenCount = 0;
        foreach (var item in _openItems)
        {
            // Null entries are skipped and not counted, although OpenTotal still includes them.
            if (item is null)
                continue;
            var info = _provider.GetInfo(item);
            if (!TabMenuFilter.Matches(info, _query))
                continue;
            OpenCount++;
            if (_openExpanded)
                _rows.Add(new(item, info, TabMenuSection.Open, null, TimeText(info.OpenedAt, now)));
        }

        ClosedCount = 0;
        foreach (var entry in _closed.Entries)
        {
            var info = _provider.GetInfo(entry.Item);
            if (!TabMenuFilter.Matches(info, _query))
                continue;
            ClosedCount++;
            if (_closedExpanded)
                _rows.Add(new(
                    entry.Item,
                    info,
                    TabMenuSection.RecentlyClosed,
                    entry,
                    _relativeTime(now, entry.ClosedAt)));
        }

        // ResolveHighlight reads the previous HighlightedIndex, so this assignment must come after
        // the rows are rebuilt and before listeners are notified.
        HighlightedIndex = ResolveHighlight(keepHighlightedItem);
        RowsChanged?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// A kept item is found again by Equals. If it is gone, the old index is clamped, so an old
    /// index 6 with 4 rows becomes 3. Rebuilds without a kept item, such as query or expand
    /// changes, highlight the first row only for a non-blank query.
    /// </summary>
    private int ResolveHighlight(object? keepHighlightedItem)
    {
        if (_rows.Count == 0)
            return -1;
        if (keepHighlightedItem is not null)
        {
            for (var index = 0; index < _rows.Count; index++)
            {
                if (Equals(_rows[index].Item, keepHighlightedItem))
                    return index;
            }

            return Math.Clamp(HighlightedIndex, 0, _rows.Count - 1);
        }

        return string.IsNullOrWhiteSpace(_query) ? -1 : 0;
    }

    /// <summary>
    /// Open items without an OpenedAt value get an empty time text.
    /// </summary>
    private string TimeText(DateTimeOffset? openedAt, DateTimeOffset now) =>
        openedAt is { } value ? _relativeTime(now, value) : string.Empty;
}
