using System.Collections.Concurrent;

namespace Lornetec.Utilities.NetStandard.Extensions;

/// <summary>
/// Provides methods helpful for working with <see cref="ConcurrentBag{T}"/>s.
/// </summary>
public static class ConcurrentCollectionExtensions
{
    /// <summary>
    /// Clear the contents of the bag by emptying all it's items.
    /// </summary>
    /// <typeparam name="T"> Type of the ConcurrentBag contents.</typeparam>
    /// <param name="bag">Instance of ConcurrentBag.</param>
    public static void Clear<T>(this ConcurrentBag<T> bag)
    {
        // Items added by other threads while this loop runs may be taken as well. The bag is empty
        // only at the moment TryTake fails.
        while(bag.TryTake(out _))
        {
        }
    }

    /// <summary>
    /// Removes all items from the ConcurrentBag and returns them as a list.
    /// </summary>
    /// <typeparam name="T"> Type of the ConcurrentBag contents.</typeparam>
    /// <param name="bag">Instance of ConcurrentBag.</param>
    public static IReadOnlyList<T> TakeAll<T>(this ConcurrentBag<T> bag)
    {
        var items = new List<T>();
        // The list order is whatever TryTake yields, not insertion order. Items added concurrently
        // may or may not be included.
        while(bag.TryTake(out T? item))
        {
            items.Add(item);
        }
        return items;
    }

    /// <summary>
    /// Takes an item from the ConcurrentBag, or returns a default value if the bag is empty.
    /// </summary>
    /// <typeparam name="T">Type of the ConcurrentBag contents.</typeparam>
    /// <param name="bag">Instance of ConcurrentBag.</param>
    /// <param name="defaultValue">Value to return if there are no items to be taken.</param>
    /// <returns>The item taken from the bag, or the default value if there are no items at all.</returns>
    public static T? TakeOrDefault<T>(this ConcurrentBag<T> bag, T? defaultValue = default)
    {
        // A null or default item taken from the bag cannot be told apart from an empty bag.
        if(bag.TryTake(out var value) == false)
            return defaultValue;

        return value;
    }

    /// <summary>
    /// Adds a range of items to the ConcurrentBag.
    /// </summary>
    /// <typeparam name="T">Type of the ConcurrentBag and the items being added.</typeparam>
    /// <param name="bag">Instance of ConcurrentBag.</param>
    /// <param name="items">Items to add to the ConcurrentBag.</param>
    public static void AddRange<T>(this ConcurrentBag<T> bag, IEnumerable<T> items)
    {
        foreach(var item in items)
        {
            bag.Add(item);
        }
    }

    /// <summary>
    /// Remove an element from the dictionary based on its key.
    /// </summary>
    /// <typeparam name="TKey">The type of the keys in the dictionary.</typeparam>
    /// <typeparam name="TValue">The type of the values in the dictionary.</typeparam>
    /// <param name="dictionary">The concurrent dictionary from which to remove the item.</param>
    /// <param name="key">The key of the item to remove.</param>
    /// <returns>Returns true if the item was successfully removed, false otherwise.</returns>
    public static bool TryRemove<TKey, TValue>(this ConcurrentDictionary<TKey, TValue> dictionary, TKey key)
        => dictionary.TryRemove(key, out _);
}
