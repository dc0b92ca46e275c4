using System.Collections;
using System.Collections.Immutable;
using System.Diagnostics.CodeAnalysis;
using Lornetec.Utilities.NetStandard;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.Docx.Model.Styles.PropertyContainers;

/// <summary>
/// A set of styles holding at most one style per ordering index, kept in the order given by an
/// <see cref="Ordering"/>.
/// </summary>
internal class OrderingSet<T> : IEquatable<OrderingSet<T>>, IEnumerable<T>
    where T : IEquatable<T>
{
    private readonly Ordering _ordering;

    /// <summary>
    /// The styles present in this set, in ascending order of their ordering index.
    /// </summary>
    private readonly IReadOnlyList<T> _elements;

    /// <summary>
    /// The ordering indices of the styles that are present in this set, in ascending order.
    /// </summary>
    private readonly List<int> _indices;

    /// <summary>
    /// Creates a new instance of <see cref="OrderingSet{T}"/> directly from its fields. This is only
    /// for internal use and trusts that the arguments are already correct, without validating them.
    /// </summary>
    private OrderingSet(
        Ordering ordering,
        IReadOnlyList<T> elements,
        List<int> indices)
    {
        // The lists are stored as given, so callers must pass them sorted ascending, of equal
        // length and with matching positions.
        _ordering = ordering;
        _elements = elements;
        _indices = indices;
    }

    /// <summary>
    /// Initialises a new <see cref="OrderingSet{T}"/> that orders its elements by their index
    /// according to a given <paramref name="ordering"/>.
    /// </summary>
    public OrderingSet(Ordering ordering, IEnumerable<T> elements)
    {
        _ordering = ordering;
        // Sorting by ordering index sets up the order that IndexOf's binary search and the Zip
        // merges depend on. _indices is derived from the already sorted elements, so the two lists
        // stay in step.
        _elements = elements.OrderBy(ordering.Of).AsList();
        _indices = _elements.Select(ordering.Of).ToList();
    }

    /// <summary>
    /// Gets the style of the specified <typeparamref name="TU"/> type from this ordering set, or
    /// throws <see cref="NotFoundException"/> if it is not present.
    /// </summary>
    public TU Get<TU>() where TU : T
    {
        var index = IndexOf<TU>();
        if (index < 0)
        {
            throw new NotFoundException();
        }
        // The cast holds because the style found at this position has the ordering index of TU.
        return (TU) _elements[index];
    }

    /// <summary>
    /// Gets the style of the specified <typeparamref name="TU"/> type from this ordering set, and whether
    /// it was successful.
    /// </summary>
    public bool TryGet<TU>([NotNullWhen(true)] out TU? property) where TU : T
    {
        var index = IndexOf<TU>();
        if (index < 0)
        {
            property = default;
            return false;
        }
        property = (TU) _elements[index];
        return true;
    }

    /// <summary>
    /// Gets the style of the specified <typeparamref name="TU"/> type from this ordering set, or
    /// <c>null</c> if it is not present.
    /// </summary>
    public TU? GetValueOrDefault<TU>() where TU : T
    {
        var index = IndexOf<TU>();
        return index >= 0 ? (TU) _elements[index] : default;
    }

    /// <summary>
    /// Returns <c>true</c> if a <typeparamref name="TU"/> style is present in this ordering set.
    /// </summary>
    public bool Contains<TU>() where TU : T
    {
        return IndexOf<TU>() >= 0;
    }

    /// <summary>
    /// Returns the position of the specified style type in this set, or a negative number if it is
    /// not present.
    /// </summary>
    private int IndexOf<TU>() where TU : T
    {
        var index = _ordering.Of<TU>();
        // BinarySearch relies on _indices being sorted ascending, which both constructors
        // maintain. Because each index appears at most once, the position found also locates the
        // matching entry in _elements.
        return _indices.BinarySearch(index);
    }

    /// <summary>
    /// Computes a new ordering set that has the same ordering, in which the given
    /// <paramref name="property"/> replaces any style with the same ordering index.
    /// </summary>
    public OrderingSet<T> With(T property)
    {
        // Room for one extra entry covers the case where the property is new rather than a
        // replacement.
        var capacity = _indices.Count;
        var elements = new List<T>(capacity: capacity + 1);
        var indices = new List<int>(capacity: capacity + 1);
        var index = _ordering.Of(property);
        int i;
        // Copies the entries whose index sorts before the new property, keeping ascending order.
        // For example, with indices [2,5,7] and a new property at 5, this copies 2, then 5 is
        // added with the new property, the old 5 is skipped, and 7 is copied.
        for (i = 0; i < capacity && _indices[i] < index; i++)
        {
            indices.Add(_indices[i]);
            elements.Add(_elements[i]);
        }
        indices.Add(index);
        elements.Add(property);
        // An existing entry with the same index is dropped, so the set keeps at most one style per
        // index.
        if (i < capacity && _indices[i] == index)
        {
            i++; // Already added this element

        }
        for (; i < capacity; i++)
        {
            indices.Add(_indices[i]);
            elements.Add(_elements[i]);
        }
        return new OrderingSet<T>(_ordering, elements, indices);
    }

    /// <summary>
    /// Computes a new ordering set that has the same ordering, but without the style of the
    /// specified <typeparamref name="TU"/> type.
    /// </summary>
    public OrderingSet<T> Without<TU>() where TU : T
    {
        var index = IndexOf<TU>();
        if (index != -1)
        {
            return new(
                _ordering,
                [.. _elements.Where((_, i) => i != index)],
                [.. _indices.Where((_, i) => i != index)]);
        }
        return this;
    }

    /// <summary>
    /// Zips the elements of two ordering sets together such that they're aligned by index.
    /// </summary>
    public static IEnumerable<(T? left, T? right)> Zip(
        OrderingSet<T>? left,
        OrderingSet<T>? right)
    {
        // The sets are aligned by raw index numbers, which are only comparable when both sets
        // share the same Ordering instance. A null set counts as empty.
        Assert.That(left is null || right is null || ReferenceEquals(left._ordering, right._ordering));
        using var leftEnumerator = left?._elements.GetEnumerator();
        using var rightEnumerator = right?._elements.GetEnumerator();
        // ToArray runs the whole pipeline before returning, because the enumerators are disposed
        // when this method exits and a lazy sequence would read them afterwards. Each element list
        // is walked once, in step with the merged indices: an enumerator advances only when its
        // side has an index in that pair, so elements stay paired with their own index.
        return OrderedList(left?._indices ?? [], right?._indices ?? [])
            .Select(pair => (
                pair.left != null && (leftEnumerator?.MoveNext() ?? false) ? leftEnumerator.Current : default,
                pair.right != null && (rightEnumerator?.MoveNext() ?? false) ? rightEnumerator.Current : default)
            )
            .ToArray();
    }

    /// <summary>
    /// Zips the elements of three ordering sets together such that they're aligned by index.
    /// </summary>
    public static IEnumerable<(T? left, T? middle, T? right)> Zip(
        OrderingSet<T>? left,
        OrderingSet<T>? middle,
        OrderingSet<T>? right)
    {
        var orderings = new Ordering?[] { left?._ordering, middle?._ordering, right?._ordering }.WhereNotNull().ToList();
        Assert.That(!orderings.Any() || orderings.All(ord => ReferenceEquals(ord, orderings.First())));

        using var leftEnumerator = left?._elements.GetEnumerator();
        using var middleEnumerator = middle?._elements.GetEnumerator();
        using var rightEnumerator = right?._elements.GetEnumerator();
        // Same pattern as the two-set Zip: the result is built eagerly, while the enumerators are
        // still live. Each set's enumerator advances only on the tuples where that set has an
        // index.
        return Align(
                left?._indices?.EmptyIfNull() ?? Enumerable.Empty<int>(),
                middle?._indices?.EmptyIfNull() ?? Enumerable.Empty<int>(),
                right?._indices?.EmptyIfNull() ?? Enumerable.Empty<int>())
            .Select(tup => (
                tup.x != null && (leftEnumerator?.MoveNext() ?? false) ? leftEnumerator.Current : default,
                tup.y != null && (middleEnumerator?.MoveNext() ?? false) ? middleEnumerator.Current : default,
                tup.z != null && (rightEnumerator?.MoveNext() ?? false) ? rightEnumerator.Current : default))
            .ToArray();
    }

    /// <summary>
    /// Merges two lists sorted in non-descending order
    /// </summary>
    private static IEnumerable<(int? left, int? right)> OrderedList(
        IReadOnlyList<int> left,
        IReadOnlyList<int> right)
    {
        int i = 0, j = 0;
        while (i < left.Count && j < right.Count)
        {
            var a = left[i];
            var b = right[j];
            // Equal indices are emitted as one pair and both lists advance. Otherwise only the
            // smaller side is emitted and advanced. For example, [1,4] and [4,6] give (1,-),
            // (4,4), (-,6).
            if (a == b)
            {
                yield return (a, b);
                i++; j++;
            }
            else if (a > b)
            {
                yield return (default, b);
                j++;
            }
            else
            {
                yield return (a, default);
                i++;
            }
        }
        // Once one list runs out, the rest of the other list is emitted unpaired.
        while (i < left.Count)
        {
            yield return (left[i++], default);
        }
        while (j < right.Count)
        {
            yield return (default, right[j++]);
        }
    }

    /// <summary>
    /// Merges three lists sorted in non-descending order
    /// </summary>
    public static IEnumerable<(int? x, int? y, int? z)> Align(
        IEnumerable<int> x,
        IEnumerable<int> y,
        IEnumerable<int> z)
    {
        using var index1 = x.GetEnumerator();
        using var index2 = y.GetEnumerator();
        using var index3 = z.GetEnumerator();
        var index1Remaining = index1.MoveNext();
        var index2Remaining = index2.MoveNext();
        var index3Remaining = index3.MoveNext();
        // Each round emits the smallest current value, placing it in every slot whose list holds
        // it and leaving the other slots null. Only those lists advance, so equal values line up
        // in one tuple. For example, x=[1,3], y=[3], z=[2] gives (1,-,-), (-,-,2), (3,3,-). If all
        // three inputs are empty, nothing is yielded.
        while (index1Remaining || index2Remaining || index3Remaining)
        {
            int? value1 = index1Remaining ? index1.Current : null;
            int? value2 = index2Remaining ? index2.Current : null;
            int? value3 = index3Remaining ? index3.Current : null;
            // At least one list still has a value here, so the set of non-null values is never
            // empty.
            var minimum = new List<int?> { value1, value2, value3 }.Where(val => val != null).Min();
            var tup = (
                value1 == minimum ? value1 : null,
                value2 == minimum ? value2 : null,
                value3 == minimum ? value3 : null);
            yield return tup;
            if (value1 == minimum)
            {
                index1Remaining = index1.MoveNext();
            }
            if (value2 == minimum)
            {
                index2Remaining = index2.MoveNext();
            }
            if (value3 == minimum)
            {
                index3Remaining = index3.MoveNext();
            }
        }
    }

    /// <summary>
    /// Indicates whether this instance and a specified object are equal.
    /// </summary>
    public bool Equals(OrderingSet<T>? other)
    {
        if (ReferenceEquals(this, other))
        {
            return true;
        }
        // Only the elements are compared, not the ordering, so two sets holding the same styles in
        // the same order are equal.
        return other != null && _elements.SequenceEqual(other._elements);
    }
    /// <inheritdoc />
    public override bool Equals(object? obj)
    {
        return obj is OrderingSet<T> other && Equals(other);
    }
    /// <inheritdoc />
    public override int GetHashCode()
    {
        // The hash is taken from the elements alone, so it agrees with Equals.
        return HashingHelper.CombineHashables((IEnumerable<object>)_elements);
    }
    public static bool operator ==(OrderingSet<T>? lhs, OrderingSet<T>? rhs)
    {
        return Equals(lhs, rhs);
    }
    public static bool operator !=(OrderingSet<T>? lhs, OrderingSet<T>? rhs)
    {
        return !Equals(lhs, rhs);
    }
    public IEnumerator<T> GetEnumerator() => _elements.GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

}
