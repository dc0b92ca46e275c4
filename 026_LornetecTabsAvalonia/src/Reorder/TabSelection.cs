using System;
using System.Collections;

namespace Lornetec.Tabs.Avalonia.Reorder;

/// <summary>
/// Pure ItemsControl selection fallback ("after-close activates the next
/// tab").
/// </summary>
internal static class TabSelection
{
    /// <summary>
    /// After removing an item that lived at <paramref name="removedIndex"/>,
    /// pick the neighbor that slid into its slot: the same index in the
    /// shortened list, or — when the removed item was last — the new last
    /// item (the one to its left).
    /// </summary>
    public static object? NeighborAfterRemoval(IList list, int removedIndex)
    {
        // Covers removal of the last item; an emptied list returns null instead of indexing at -1.
        if (removedIndex >= list.Count)
        {
            return list.Count <= 0 ? null : list[removedIndex - 1];
        }

        return list[removedIndex];
    }
}
