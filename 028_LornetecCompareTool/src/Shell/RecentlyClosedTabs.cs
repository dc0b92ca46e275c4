using System;
using System.Collections.Generic;
using Lornetec.Tabs.Avalonia.Menu;

namespace Lornetec.CompareTool.Shell;

/// <summary>
/// A bounded recently-closed list: the newest entry first, and once <c>capacity</c> entries are held
/// the oldest one falls off the end.
/// </summary>
public sealed class RecentlyClosedTabs : IRecentlyClosedTabs
{
    private readonly List<ClosedTabEntry> _entries = new();
    private readonly int _capacity;

    public RecentlyClosedTabs(int capacity)
    {
        _capacity = capacity;
    }

    public IReadOnlyList<ClosedTabEntry> Entries => _entries;

    public event EventHandler? Changed;

    public void Record(object item, int index, DateTimeOffset closedAt)
    {
        _entries.Insert(0, new ClosedTabEntry(item, index, closedAt));

        if (_entries.Count > _capacity)
        {
            _entries.RemoveRange(_capacity, _entries.Count - _capacity);
        }

        Changed?.Invoke(this, EventArgs.Empty);
    }

    public bool Remove(ClosedTabEntry entry)
    {
        if (!_entries.Remove(entry))
        {
            return false;
        }

        Changed?.Invoke(this, EventArgs.Empty);
        return true;
    }
}
