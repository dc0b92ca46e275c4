using System;
using System.Collections.Generic;

namespace Lornetec.CompareTool.Shell
{
    /// <summary>
    /// Extends the shared tab menu history with grouped recording for multi-tab closes.
    /// </summary>
    public interface IShellRecentlyClosedTabs : Lornetec.Tabs.Avalonia.Menu.IRecentlyClosedTabs
    {
        /// <summary>
        /// Records all tabs closed simultaneously with one stable group, so reopening the group restores
        /// exactly these tabs together.
        /// </summary>
        void RecordAll( IEnumerable<object> tabs, DateTimeOffset closedAt );
    }
}
