using System;
using System.Collections.Generic;

namespace Lornetec.Tabs.Avalonia.Menu;

/// <summary>
/// The in-memory <see cref="IRecentlyClosedTabs"/> a tab control uses when the host supplies none:
/// the most recently closed tab first.
/// </summary>
internal sealed class RecentlyClosedTabList : IRecentlyClosedTabs
{
    private readonly List<ClosedTabEntry> _entries = [];

    public IReadOnlyList<ClosedTabEntry> Entries => _entries;

    public event EventHandler? Changed;

    public void Record(object item, int index, DateTimeOffset closedAt)
    {
        _entries.Insert(0, new ClosedTabEntry(item, index, closedAt));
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
