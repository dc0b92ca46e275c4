/*
 * Holds the text shown by the tab menu flyout and its button: section headers, empty-state
 * messages that differ when a search hides every item, the search watermark and the tooltip.
 */
namespace Lornetec.Tabs.Avalonia.Menu;

/// <summary>
/// Localizable copy used by the All tabs ... button's flyout.
/// </summary>
public sealed record TabMenuStrings(
    string OpenTabsHeader,
    string RecentlyClosedHeader,
    string NoOpenTabs,
    string NoOpenTabsMatch,
    string NoRecentlyClosedTabs,
    string NoRecentlyClosedTabsMatch,
    string SearchWatermark,
    string MenuButtonTooltip)
{
    /// <summary>
    /// Shared English instance; as a record it can seed localized variants through a with
    /// expression that replaces only some values.
    /// </summary>
    public static TabMenuStrings Default { get; } = new(
        OpenTabsHeader: "Open tabs",
        RecentlyClosedHeader: "Recently closed",
        NoOpenTabs: "No open tabs",
        NoOpenTabsMatch: "No open tabs match",
        NoRecentlyClosedTabs: "No recently closed tabs",
        NoRecentlyClosedTabsMatch: "No recently closed tabs match",
        SearchWatermark: "Search tabs",
        MenuButtonTooltip: "All tabs");
}
