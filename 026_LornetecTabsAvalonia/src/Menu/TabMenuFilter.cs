namespace Lornetec.Tabs.Avalonia.Menu;

/// <summary>
/// The menu's search rule: a blank query matches every tab; otherwise the trimmed query must
/// appear, ignoring case, in the tab's title or kind.
/// </summary>
public static class TabMenuFilter
{
    public static bool Matches(TabMenuItemInfo info, string? query)
    {
        if (string.IsNullOrWhiteSpace(query))
        {
            return true;
        }

        var text = query.Trim();
        return (info.Title?.Contains(text, StringComparison.CurrentCultureIgnoreCase) ?? false)
               || (info.Kind?.Contains(text, StringComparison.CurrentCultureIgnoreCase) ?? false);
    }
}
