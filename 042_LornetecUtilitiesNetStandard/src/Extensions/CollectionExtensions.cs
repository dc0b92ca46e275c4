using System.Collections.ObjectModel;

namespace Lornetec.Utilities.NetStandard.Extensions;

public static class CollectionExtensions
{
    /// <summary>
    /// Adds a range of items to the HashSet.
    /// </summary>
    /// <typeparam name="T">The type of the items in the HashSet.</typeparam>
    /// <param name="hashSet">The HashSet to add items to.</param>
    /// <param name="items">The items to add to the HashSet.</param>
    public static void AddRange<T>(this HashSet<T> hashSet, IEnumerable<T> items)
    {
        foreach (var item in items)
        {
            hashSet.Add(item);
        }
    }

    /// <summary>
    /// An empty list has no index -1, so this throws instead of returning a default.
    /// </summary>
    public static T LastItem<T>(this IReadOnlyList<T> list)
        => list[list.Count - 1];

    public static void ClearOneByOne<T>(this ObservableCollection<T> collection)
    {
        // Removing items one by one raises a Remove notification for each item rather than the
        // single Reset that Clear raises. Taking from the end avoids shifting the remaining items.
        while (collection.Count > 0)
            collection.RemoveAt(collection.Count - 1);
    }
}
