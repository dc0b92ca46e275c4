/*
 * Holds a fixed copy of a sequence and compares, hashes and prints it by content, in order. The
 * array taken in the constructor is never changed afterwards, so equality and hash stay stable
 * while the list serves as a dictionary key or sits inside a record.
 */
using System.Collections;

namespace Lornetec.Utilities.NetStandard.Collections;

/// <summary>
/// A read-only list compared by value, so a record holding one keeps value equality; ToString
/// lists the items, which keeps record printing readable.
/// </summary>
public sealed class ImmutableValueList<T> : IReadOnlyList<T>, IEquatable<ImmutableValueList<T>>
{
    private readonly T[] _items;

    public ImmutableValueList(IEnumerable<T> items)
    {
        // Copied once, so later changes to the source sequence do not reach the list.
        _items = items.ToArray();
    }

    public int Count => _items.Length;

    public T this[int index] => _items[index];

    public IEnumerator<T> GetEnumerator() => ((IEnumerable<T>)_items).GetEnumerator();

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

    public bool Equals(ImmutableValueList<T>? other) =>
        other is not null && (ReferenceEquals(this, other) || _items.SequenceEqual(other._items));

    public override bool Equals(object? obj) => obj is ImmutableValueList<T> other && Equals(other);

    /// <summary>
    /// Mixes the items in order, so lists that are equal by SequenceEqual get equal hashes, while
    /// [1, 2] and [2, 1] usually differ.
    /// </summary>
    public override int GetHashCode()
    {
        var hash = new HashCode();
        foreach (var item in _items)
        {
            hash.Add(item);
        }

        return hash.ToHashCode();
    }

    /// <summary>
    /// Two nulls are equal. A null and a list are not.
    /// </summary>
    public static bool operator ==(ImmutableValueList<T>? left, ImmutableValueList<T>? right) =>
        left is null ? right is null : left.Equals(right);

    public static bool operator !=(ImmutableValueList<T>? left, ImmutableValueList<T>? right) => !(left == right);

    public override string ToString() => $"[{string.Join(", ", _items)}]";
}
