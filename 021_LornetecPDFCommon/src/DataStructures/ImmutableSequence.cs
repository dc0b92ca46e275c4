using System.Collections;
using System.Collections.Generic;
using System.Collections.Immutable;

namespace Lornetec.Utilities.NetStandard.DataStructures;

/// <summary>
/// Read-only list whose Add returns a new sequence and leaves this one unchanged, so instances can
/// be shared freely between the objects built from them.
/// </summary>
internal sealed class ImmutableSequence<T> : IReadOnlyList<T>
{
    private readonly ImmutableList<T> _items;

    public ImmutableSequence()
    {
        _items = ImmutableList<T>.Empty;
    }

    public ImmutableSequence(IEnumerable<T> items)
    {
        _items = ImmutableList.CreateRange(items);
    }

    private ImmutableSequence(ImmutableList<T> items)
    {
        _items = items;
    }

    public int Count => _items.Count;

    public T this[int index] => _items[index];

    public ImmutableSequence<T> Add(T item) => new ImmutableSequence<T>(_items.Add(item));

    public ImmutableSequence<T> Add(IEnumerable<T> items) => new ImmutableSequence<T>(_items.AddRange(items));

    public IEnumerator<T> GetEnumerator() => _items.GetEnumerator();

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}
