using System.Collections;

namespace Lornetec.Tabs.Avalonia.Reorder;

/// <summary>
/// Pure list operations for moving a tab item between items sources.
/// </summary>
internal static class TabTransfer
{
    /// <summary>Removes the item at <paramref name="index"/> and returns it.</summary>
    public static object? Detach(IList list, int index)
    {
        // Throws on an out-of-range index, because the list indexer does.
        var item = list[index];
        list.RemoveAt(index);
        return item;
    }

    /// <summary>Puts a detached item back at its original index.</summary>
    public static void RestoreTo(IList list, int index, object? item)
    {
        // The index must be in 0..Count of the list as it is now; RestoreTo relies on nothing
        // having shifted since Detach.
        list.Insert(index, item);
    }

    /// <summary>Inserts a transferred item into the destination list.</summary>
    public static void Insert(IList list, int index, object? item)
    {
        list.Insert(index, item);
    }

    /// <summary>Whether the list has no items left.</summary>
    public static bool IsEmptied(IList list)
    {
        return list.Count == 0;
    }
}
