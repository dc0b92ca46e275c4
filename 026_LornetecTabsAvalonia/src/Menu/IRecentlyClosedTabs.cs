using System;
using System.Collections.Generic;

namespace Lornetec.Tabs.Avalonia.Menu
{
    /// <summary>Records recently closed tabs for menus and optional restoration.</summary>
    public interface IRecentlyClosedTabs
    {
        /// <summary>Gets recently closed entries in recency order.</summary>
        IReadOnlyList<ClosedTabEntry> Entries { get; }

        /// <summary>Occurs when the observable menu should rebuild.</summary>
        event EventHandler? Changed;

        /// <summary>Records a tab that left a control.</summary>
        /// <param name="item">Presented item that was closed.</param>
        /// <param name="index">Zero-based source position at closing time.</param>
        /// <param name="closedAt">Time the tab left the control.</param>
        void Record(object item, int index, DateTimeOffset closedAt);

        /// <summary>Removes an entry before automatic restoration.</summary>
        /// <param name="entry">Entry returned by <see cref="Entries"/>.</param>
        bool Remove(ClosedTabEntry entry);
    }
}
