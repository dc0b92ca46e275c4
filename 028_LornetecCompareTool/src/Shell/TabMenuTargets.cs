using System;
using System.Collections.Generic;
using System.Linq;
using Lornetec.CompareTool.ComparisonDisplay;

namespace Lornetec.CompareTool.Shell;

/// <summary>
/// What the <see cref="Avalonia.Controls.ContextMenu"/> at the mouse point is about.
/// </summary>
public enum TabMenuTarget
{
    /// <summary>An open comparison tab: the per-tab menu, which acts on that tab.</summary>
    Tab,

    /// <summary>Empty title space: the all-tabs listing menu.</summary>
    TitleBar,

    /// <summary>A text box: its own menu for copying its selection.</summary>
    TextInput,

    /// <summary>The right click was inside an already open menu.</summary>
    AllTabsPopup,

    /// <summary>Empty space of the tab strip, which keeps the tab library's own menu.</summary>
    TabStripBackground,

    /// <summary>A button of the tab strip, which keeps the tab library's own menu.</summary>
    TabStripButton,
}

/// <summary>
/// Decides what a context menu about to open is about, from the control it was requested on.
/// </summary>
public static class TabMenuTargets
{
    /// <summary>
    /// Classifies the control a context menu was requested on. A text box anywhere up the tree counts as text input.
    /// </summary>
    public static TabMenuTarget Resolve(object? source, bool ownedByMenu, out TabItemModel? tab)
    {
        // The out value starts null so every early return leaves no tab behind.
        tab = null;

        // A right click inside an open menu wins over whatever control sits under it.
        if (ownedByMenu)
        {
            return TabMenuTarget.AllTabsPopup;
        }

        // Walk up the visual tree rather than testing DataContext on the hit control only.
        for (var target = source as Avalonia.StyledElement; target != null; target = target.Parent)
        {
            if (target is Avalonia.Controls.TextBox)
            {
                // A tab found lower in the tree is dropped, so a text box inside a tab still gets
                // the text menu and not the per-tab one.
                tab = null;
                return TabMenuTarget.TextInput;
            }

            // The nearest ancestor carrying a tab model wins; ancestors further up cannot
            // overwrite it.
            tab ??= target.DataContext as TabItemModel;
        }

        if (tab != null)
        {
            return TabMenuTarget.Tab;
        }

        return TabMenuTarget.TitleBar;
    }

    /// <summary>
    /// Every tab after <paramref name="tab"/>: what "Close tabs to the right" closes. Empty for the last tab
    /// and when <paramref name="tab"/> is not among <paramref name="tabs"/>. Input order is preserved.
    /// </summary>
    public static IReadOnlyList<TabItemModel> RightOf(IList<TabItemModel> tabs, TabItemModel tab)
    {
        ArgumentNullException.ThrowIfNull(tabs);

        var index = tabs.IndexOf(tab);
        // A tab not in the list yields an empty list rather than closing everything; for the last
        // tab, Skip past the end is also empty.
        return index < 0 ? new List<TabItemModel>() : tabs.Skip(index + 1).ToList();
    }

    /// <summary>Every tab except <paramref name="tab"/>, or none when <paramref name="tab"/> is not among them.</summary>
    public static IReadOnlyList<TabItemModel> OthersThan(IList<TabItemModel> tabs, TabItemModel tab)
    {
        ArgumentNullException.ThrowIfNull(tabs);

        // Removes by reference equality unless the model overrides it, so duplicate entries of the
        // same tab are all excluded.
        return tabs.IndexOf(tab) < 0 ? new List<TabItemModel>() : tabs.Where(other => other != tab).ToList();
    }
}
