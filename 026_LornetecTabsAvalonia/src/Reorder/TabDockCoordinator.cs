using System;
using System.Collections.Generic;
using Avalonia.Controls;

namespace Lornetec.Tabs.Avalonia.Reorder;

/// <summary>
/// The tab-move coordinator: pulls an item (or a contiguous range of items)
/// out of a source <see cref="TabsControl"/> and inserts it into a target,
/// handling selection fix-up, the <c>TabDockedInto</c> / <c>TabsDockedInto</c>
/// event, and the source-window "emptied" policy. Used by the drag reorder
/// (same-collection, cross-collection, cross-window) and by programmatic docking.
///
/// The caller owns gesture state, the dragged container, and DP-list
/// transplantation; this class owns the collection mutation, selection, event,
/// and policy.
/// </summary>
internal static class TabDockCoordinator
{
    /// <summary>
    /// Moves <paramref name="item"/> from <paramref name="sourceTabs"/> (in
    /// <paramref name="sourceWindow"/>) into <paramref name="target"/> (in
    /// <paramref name="targetWindow"/>) at <paramref name="insertIndex"/>.
    /// </summary>
    public static DockResult Dock(
        TabsControl sourceTabs, Window? sourceWindow, object item,
        TabsControl target, Window? targetWindow, int insertIndex,
        bool askToCloseSource = true)
    {
        var sourceItems = sourceTabs.ItemsSource;
        var targetItems = target.ItemsSource;
        if (targetItems == null) return new DockResult(false, false);

        // A null source list or an item not found gives -1, so nothing is removed and the item is
        // still inserted and selected in the target.
        var removeIndex = sourceItems?.IndexOf(item) ?? -1;
        var wasSelected = Equals(sourceTabs.SelectedItem, item);   // capture before mutation

        if (removeIndex >= 0) sourceItems!.RemoveAt(removeIndex);
        // Clamping keeps an out-of-range drop index valid; when source and target share a list,
        // the count is taken after removal, so an index past the end lands last.
        var insert = Math.Clamp(insertIndex, 0, targetItems.Count);
        TabTransfer.Insert(targetItems, insert, item);

        // Only a source that lost its selected tab gets a new selection, chosen by position
        // relative to the removed index.
        if (wasSelected && removeIndex >= 0 && !ReferenceEquals(sourceTabs, target))
            sourceTabs.SelectedItem = TabSelection.NeighborAfterRemoval(sourceItems!, removeIndex);
        target.SelectedItem = item;

        target.RaiseTabDockedInto(new TabDockedIntoEventArgs(
            item, sourceTabs, target, insert, sourceWindow, targetWindow));

        return new DockResult(true, askToCloseSource && ShouldCloseSource(sourceTabs, sourceItems, sourceWindow));
    }

    /// <summary>
    /// Moves an ordered, contiguous <paramref name="items"/> range from
    /// <paramref name="sourceTabs"/> into <paramref name="target"/> at
    /// <paramref name="insertIndex"/>: one insert call, one
    /// <c>TabsDockedInto</c> event, one selection fix-up (and source-close
    /// decision when the source is fully emptied).
    /// </summary>
    public static DockResult DockRange(
        TabsControl sourceTabs, Window? sourceWindow, IReadOnlyList<object> items,
        TabsControl target, Window? targetWindow, int insertIndex,
        bool askToCloseSource = true)
    {
        var sourceItems = sourceTabs.ItemsSource;
        var targetItems = target.ItemsSource;
        if (sourceItems == null || targetItems == null || items.Count == 0)
            return new DockResult(false, false);

        var wasSelected = sourceTabs.SelectedItem;
        // The index is captured before removal so the neighbor can be picked by position once the
        // selected tab is gone.
        var selectedIndex = wasSelected == null ? -1 : sourceItems.IndexOf(wasSelected);

        var insert = Math.Clamp(insertIndex, 0, targetItems.Count);
        var moved = new List<object>(items.Count);
        // Items go in at consecutive positions starting at the clamped index, so the run keeps its
        // given order in the target.
        var run = insert;
        foreach (var item in items)
        {
            var sourceIndex = sourceItems.IndexOf(item);
            // Items no longer in the source are skipped; the event reports only what actually
            // moved.
            if (sourceIndex < 0) continue;                          // already gone
            sourceItems.RemoveAt(sourceIndex);
            TabTransfer.Insert(targetItems, run++, item);
            moved.Add(item);
        }
        if (moved.Count == 0) return new DockResult(false, false);

        // The source's selected tab stays selected if it was in the run; otherwise the first moved
        // item is selected.
        target.SelectedItem = wasSelected != null && moved.Contains(wasSelected) ? wasSelected : moved[0];
        // Clamping covers a selected index beyond the shrunken list when several earlier tabs were
        // removed.
        if (selectedIndex >= 0 && sourceItems.IndexOf(wasSelected) < 0)
            sourceTabs.SelectedItem = TabSelection.NeighborAfterRemoval(sourceItems, Math.Clamp(selectedIndex, 0, sourceItems.Count));

        target.RaiseTabsDockedInto(new TabsDockedIntoEventArgs(
            moved, sourceTabs, target, insert, sourceWindow, targetWindow));

        return new DockResult(true, askToCloseSource && ShouldCloseSource(sourceTabs, sourceItems, sourceWindow));
    }

    /// <summary>
    /// The window factory is asked only when the source list is emptied, and only a CloseWindow
    /// answer closes it.
    /// </summary>
    private static bool ShouldCloseSource(TabsControl sourceTabs, System.Collections.IList? sourceItems, Window? sourceWindow)
        => sourceItems != null && TabTransfer.IsEmptied(sourceItems)
        && sourceTabs.WindowFactory?.OnEmptied(sourceTabs, sourceWindow) == EmptiedResponse.CloseWindow;
}
