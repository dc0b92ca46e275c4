using System.Collections;

namespace Lornetec.Utilities.NetStandard.Collections;

/// <summary>
/// A read-only list with value equality: two lists are equal when they hold equal items in the
/// same order. This lets records that carry lists compare by content.
/// </summary>
public class ImmutableList<T> : IReadOnlyList<T>, IEquatable<ImmutableList<T>>
{
    public static ImmutableList<T> Empty { get; } = new();

    private readonly T[] _items;

    public ImmutableList()
    {
        _items = Array.Empty<T>();
    }

    public ImmutableList(IEnumerable<T> items)
    {
        // Copied once, so later changes to the source do not reach the list.
        _items = items.ToArray();
    }

    public int Count => _items.Length;

    public T this[int index] => _items[index];

    public IEnumerator<T> GetEnumerator() => ((IEnumerable<T>)_items).GetEnumerator();

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

    public bool Equals(ImmutableList<T>? other)
    {
        if (other is null) return false;
        if (ReferenceEquals(this, other)) return true;
        return _items.SequenceEqual(other._items);
    }

    public override bool Equals(object? obj) => obj is ImmutableList<T> other && Equals(other);

    public override int GetHashCode()
    {
        var hash = new HashCode();
        foreach (var item in _items)
        {
            hash.Add(item);
        }

        return hash.ToHashCode();
    }

    public static bool operator ==(ImmutableList<T>? left, ImmutableList<T>? right) =>
        left is null ? right is null : left.Equals(right);

    public static bool operator !=(ImmutableList<T>? left, ImmutableList<T>? right) => !(left == right);

    public override string ToString() => $"[{string.Join(", ", _items)}]";
}
