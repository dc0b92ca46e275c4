using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace Lornetec.Utilities.NetStandard.DataStructures;

/// <summary>
/// A cache holding at most <c>capacity</c> entries; adding beyond that evicts the least recently
/// used entry and passes its value to the eviction callback. A successful lookup counts as a use.
/// Not thread-safe: callers synchronise.
/// </summary>
public class LruCache<TKey, TValue> where TKey : notnull
{
    private readonly int capacity;
    private readonly Action<TValue>? onEvict;
    private readonly Dictionary<TKey, LinkedListNode<KeyValuePair<TKey, TValue>>> nodes = new();
    // Most recently used first.
    private readonly LinkedList<KeyValuePair<TKey, TValue>> order = new();

    public LruCache(int capacity, Action<TValue>? onEvict = null)
    {
        if (capacity <= 0)
        {
            throw new ArgumentOutOfRangeException(nameof(capacity), capacity, "Capacity must be positive.");
        }

        this.capacity = capacity;
        this.onEvict = onEvict;
    }

    public int Count => nodes.Count;

    public bool TryGet(TKey key, [MaybeNullWhen(false)] out TValue value)
    {
        if (nodes.TryGetValue(key, out var node))
        {
            order.Remove(node);
            order.AddFirst(node);
            value = node.Value.Value;
            return true;
        }

        value = default;
        return false;
    }

    /// <summary>
    /// Returns the cached value, or adds the one <paramref name="factory"/> makes; <paramref name="added"/>
    /// tells which happened.
    /// </summary>
    public TValue GetOrAdd(TKey key, Func<TValue> factory, ref bool added)
    {
        if (TryGet(key, out var existing))
        {
            added = false;
            return existing;
        }

        var value = factory();
        nodes[key] = order.AddFirst(new KeyValuePair<TKey, TValue>(key, value));
        added = true;

        while (nodes.Count > capacity)
        {
            var last = order.Last!;
            order.RemoveLast();
            nodes.Remove(last.Value.Key);
            onEvict?.Invoke(last.Value.Value);
        }

        return value;
    }

    /// <summary>
    /// Removes the entry without calling the eviction callback.
    /// </summary>
    public bool Remove(TKey key)
    {
        if (!nodes.TryGetValue(key, out var node))
        {
            return false;
        }

        order.Remove(node);
        nodes.Remove(key);
        return true;
    }
}
