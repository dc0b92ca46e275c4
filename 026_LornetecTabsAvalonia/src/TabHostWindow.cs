using Avalonia;
using Avalonia.Controls;
using Avalonia.Platform;
using Lornetec.Tabs.Avalonia.Controls;
using Lornetec.Tabs.Avalonia.Menu;
using Lornetec.Tabs.Avalonia.Platform;

namespace Lornetec.Tabs.Avalonia
{
    /// <summary>
    /// Receives a window's tab residue before its guard closes, then decides
    /// whether its lifecycle ends.
    /// </summary>
    public enum EmptiedResponse
    {
        /// <summary>The application continues with this window hidden.</summary>
        DoNothing,
        /// <summary>The carrier chrome closes.</summary>
        CloseWindow
    }

    /// <summary>Supplies host windows for tear-off and receives carrier-close residue.</summary>
    public interface ITabWindowFactory
    {
        /// <summary>Creates a hidden host window for the given partition.</summary>
        TabHostWindow CreateHost(string partition);

        /// <summary>Adopts empty carrier chrome and decides its close outcome.</summary>
        EmptiedResponse OnEmptied(TabsControl tabsControl, Window window);
    }

    /// <summary>Invoked while a tab is about to close.</summary>
    public delegate void TabClosingCallback(TabClosingEventArgs args);

    /// <summary>Recreates a presented item from a recently closed entry.</summary>
    public delegate object TabRestoreCallback(ClosedTabEntry entry);
}
