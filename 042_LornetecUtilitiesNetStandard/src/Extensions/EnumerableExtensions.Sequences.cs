using System.Text;

namespace Lornetec.Utilities.NetStandard.Extensions;

/// <summary>
/// Sequence helpers used across the solution: joining, reversing, picking by key, splitting and
/// zipping.
/// </summary>
public static partial class EnumerableExtensions
{
    public static string StringConcat(this IEnumerable<char> chars)
    {
        var builder = new StringBuilder();
        foreach (var c in chars)
        {
            builder.Append(c);
        }

        return builder.ToString();
    }

    public static string StringConcat(this IEnumerable<string> strings) => string.Concat(strings);

    public static string StringJoin(this IEnumerable<string> strings, string separator) => string.Join(separator, strings);

    public static string StringJoin<T>(this IEnumerable<T> items, string separator) => string.Join(separator, items);

    /// <summary>
    /// Walks the list from its last item to its first without copying it.
    /// </summary>
    public static IEnumerable<T> EnumerateReversed<T>(this IReadOnlyList<T> list)
    {
        for (var i = list.Count - 1; i >= 0; i--)
        {
            yield return list[i];
        }
    }

    public static IEnumerable<T> EnumerateReversed<T>(this List<T> list) => ((IReadOnlyList<T>)list).EnumerateReversed();

    public static IEnumerable<T> EnumerateReversed<T>(this T[] array) => ((IReadOnlyList<T>)array).EnumerateReversed();

    public static bool IsNullOrEmpty(this string? value) => string.IsNullOrEmpty(value);

    public static bool IsNullOrEmpty<T>(this IEnumerable<T>? enumerable) => enumerable is null || !enumerable.Any();

    /// <summary>
    /// The item with the smallest key; the first one wins a tie. Throws InvalidOperationException
    /// on an empty sequence.
    /// </summary>
    public static T ArgMin<T, TKey>(this IEnumerable<T> enumerable, Func<T, TKey> keySelector) =>
        ArgBest(enumerable, keySelector, smaller: true);

    /// <summary>
    /// The item with the largest key; the first one wins a tie. Throws InvalidOperationException
    /// on an empty sequence.
    /// </summary>
    public static T ArgMax<T, TKey>(this IEnumerable<T> enumerable, Func<T, TKey> keySelector) =>
        ArgBest(enumerable, keySelector, smaller: false);

    private static T ArgBest<T, TKey>(IEnumerable<T> enumerable, Func<T, TKey> keySelector, bool smaller)
    {
        var comparer = Comparer<TKey>.Default;
        using var enumerator = enumerable.GetEnumerator();
        if (!enumerator.MoveNext())
        {
            throw new InvalidOperationException("Sequence contains no elements");
        }

        var best = enumerator.Current;
        var bestKey = keySelector(best);
        while (enumerator.MoveNext())
        {
            var key = keySelector(enumerator.Current);
            var comparison = comparer.Compare(key, bestKey);
            // Strict comparison, so an equal key later on does not replace the earlier item.
            if (smaller ? comparison < 0 : comparison > 0)
            {
                best = enumerator.Current;
                bestKey = key;
            }
        }

        return best;
    }

    /// <summary>
    /// Ends the current group after each item for which the predicate holds: with "is even",
    /// 1,2,3,5,4 gives [1,2],[3,5,4]. A trailing group is yielded even when its last item did not
    /// match; empty input yields nothing.
    /// </summary>
    public static IEnumerable<List<T>> SplitAfter<T>(this IEnumerable<T> enumerable, Func<T, bool> predicate) =>
        enumerable.SplitAfter((item, _) => predicate(item));

    public static IEnumerable<List<T>> SplitAfter<T>(this IEnumerable<T> enumerable, Func<T, int, bool> predicate)
    {
        var group = new List<T>();
        var index = 0;
        foreach (var item in enumerable)
        {
            group.Add(item);
            if (predicate(item, index++))
            {
                yield return group;
                group = new List<T>();
            }
        }

        if (group.Count > 0)
        {
            yield return group;
        }
    }

    /// <summary>
    /// Starts a new group whenever the predicate result differs from the previous item's, so
    /// "ab  c" split on char.IsWhiteSpace gives "ab", "  ", "c".
    /// </summary>
    public static IEnumerable<List<T>> SplitOnChange<T, TKey>(this IEnumerable<T> enumerable, Func<T, TKey> keySelector)
    {
        var group = new List<T>();
        TKey previous = default!;
        foreach (var item in enumerable)
        {
            var key = keySelector(item);
            if (group.Count > 0 && !EqualityComparer<TKey>.Default.Equals(previous, key))
            {
                yield return group;
                group = new List<T>();
            }

            group.Add(item);
            previous = key;
        }

        if (group.Count > 0)
        {
            yield return group;
        }
    }

    /// <summary>
    /// Splits on separator items, which are dropped: with "is zero", 1,0,2,3,0 gives [1],[2,3],[].
    /// The group after the last separator is always yielded, even when empty.
    /// </summary>
    public static IEnumerable<List<T>> SplitOn<T>(this IEnumerable<T> enumerable, Func<T, bool> isSeparator)
    {
        var group = new List<T>();
        foreach (var item in enumerable)
        {
            if (isSeparator(item))
            {
                yield return group;
                group = new List<T>();
            }
            else
            {
                group.Add(item);
            }
        }

        yield return group;
    }

    /// <summary>
    /// Every pair of an item from the first sequence with one from the second, first sequence
    /// outermost: [1,2] x [a,b] gives (1,a),(1,b),(2,a),(2,b). The second sequence is read once.
    /// </summary>
    public static IEnumerable<(T1, T2)> Product<T1, T2>(this IEnumerable<T1> first, IEnumerable<T2> second)
    {
        var secondList = second.ToList();
        foreach (var a in first)
        {
            foreach (var b in secondList)
            {
                yield return (a, b);
            }
        }
    }

    /// <summary>
    /// Like Zip for three sequences; stops at the end of the shortest one.
    /// </summary>
    public static IEnumerable<(T1, T2, T3)> ZipThree<T1, T2, T3>(this IEnumerable<T1> first, IEnumerable<T2> second,
        IEnumerable<T3> third)
    {
        using var e1 = first.GetEnumerator();
        using var e2 = second.GetEnumerator();
        using var e3 = third.GetEnumerator();
        while (e1.MoveNext() && e2.MoveNext() && e3.MoveNext())
        {
            yield return (e1.Current, e2.Current, e3.Current);
        }
    }

    /// <summary>
    /// Zips to the end of the longer sequence, padding the shorter side with default.
    /// </summary>
    public static IEnumerable<(T? Item1, T? Item2)> ZipLongest<T>(this IEnumerable<T> first, IEnumerable<T> second)
    {
        using var e1 = first.GetEnumerator();
        using var e2 = second.GetEnumerator();
        while (true)
        {
            var has1 = e1.MoveNext();
            var has2 = e2.MoveNext();
            if (!has1 && !has2)
            {
                yield break;
            }

            yield return (has1 ? e1.Current : default, has2 ? e2.Current : default);
        }
    }

    /// <summary>The smallest value, or null for an empty sequence.</summary>
    public static T? MinOrDefault<T>(this IEnumerable<T> enumerable) where T : struct, IComparable<T> =>
        enumerable.Any() ? enumerable.Min() : null;

    /// <summary>The smallest non-null value, or null when there is none.</summary>
    public static T? MinOrDefault<T>(this IEnumerable<T?> enumerable) where T : struct, IComparable<T> =>
        enumerable.WhereHasValue().MinOrDefault();

    /// <summary>The largest value, or null for an empty sequence.</summary>
    public static T? MaxOrDefault<T>(this IEnumerable<T> enumerable) where T : struct, IComparable<T> =>
        enumerable.Any() ? enumerable.Max() : null;

    public static T? MaxOrDefault<T>(this IEnumerable<T?> enumerable) where T : struct, IComparable<T> =>
        enumerable.WhereHasValue().MaxOrDefault();

    /// <summary>
    /// The smallest and largest item by the default comparer, found in one pass. Throws
    /// InvalidOperationException on an empty sequence.
    /// </summary>
    public static (T Min, T Max) MinAndMax<T>(this IEnumerable<T> enumerable)
    {
        var comparer = Comparer<T>.Default;
        using var enumerator = enumerable.GetEnumerator();
        if (!enumerator.MoveNext())
        {
            throw new InvalidOperationException("Sequence contains no elements");
        }

        var min = enumerator.Current;
        var max = enumerator.Current;
        while (enumerator.MoveNext())
        {
            var current = enumerator.Current;
            if (comparer.Compare(current, min) < 0) min = current;
            if (comparer.Compare(current, max) > 0) max = current;
        }

        return (min, max);
    }

    /// <summary>
    /// How many items fall under each key, keys in the order first seen.
    /// </summary>
    public static Dictionary<TKey, int> GroupCount<T, TKey>(this IEnumerable<T> enumerable, Func<T, TKey> keySelector)
        where TKey : notnull
    {
        var counts = new Dictionary<TKey, int>();
        foreach (var item in enumerable)
        {
            var key = keySelector(item);
            counts[key] = counts.TryGetValue(key, out var count) ? count + 1 : 1;
        }

        return counts;
    }

    /// <summary>
    /// Counts each distinct item with the given equality comparer.
    /// </summary>
    public static Dictionary<T, int> ToCounter<T>(this IEnumerable<T> enumerable, IEqualityComparer<T>? comparer = null)
        where T : notnull
    {
        var counts = new Dictionary<T, int>(comparer);
        foreach (var item in enumerable)
        {
            counts[item] = counts.TryGetValue(item, out var count) ? count + 1 : 1;
        }

        return counts;
    }

    /// <summary>
    /// The most frequent item; on a tie the one seen first wins. Throws InvalidOperationException
    /// on an empty sequence.
    /// </summary>
    public static T Mode<T>(this IEnumerable<T> enumerable) where T : notnull =>
        enumerable.ToCounter().ArgMax(pair => pair.Value).Key;

    /// <summary>
    /// The most frequent key among the items, ties going to the key seen first.
    /// </summary>
    public static TKey Mode<T, TKey>(this IEnumerable<T> enumerable, Func<T, TKey> keySelector) where TKey : notnull =>
        enumerable.Select(keySelector).Mode();

    /// <summary>
    /// Reads everything into a list first, so callers may change the underlying collection (for
    /// example remove XML elements) while iterating the result.
    /// </summary>
    public static IEnumerable<T> BufferOne<T>(this IEnumerable<T> enumerable) => enumerable.ToList();

    /// <summary>
    /// Hands the first item out through <paramref name="first"/> (default when empty) and returns
    /// the whole sequence, first item included, read only once.
    /// </summary>
    public static IEnumerable<T> ExtractFirstOrDefault<T>(this IEnumerable<T> enumerable, out T? first)
    {
        var list = enumerable.ToList();
        first = list.Count > 0 ? list[0] : default;
        return list;
    }

    /// <summary>
    /// The nodes from first to last. The next node is read before each node is handed out, so the
    /// caller may remove the current node while iterating.
    /// </summary>
    public static IEnumerable<LinkedListNode<T>> EnumerateNodes<T>(this LinkedList<T> list)
    {
        var node = list.First;
        while (node is not null)
        {
            var next = node.Next;
            yield return node;
            node = next;
        }
    }

    public static IEnumerable<T> Flatten<T>(this IEnumerable<IEnumerable<T>> enumerable) => enumerable.SelectMany(items => items);

    public static bool AnyTrue(this IEnumerable<bool> enumerable) => enumerable.Any(value => value);

    /// <summary>True when every value is true; an empty sequence gives true.</summary>
    public static bool All(this IEnumerable<bool> enumerable) => enumerable.All(value => value);

    public static void Swap<T>(this IList<T> list, int first, int second) =>
        (list[first], list[second]) = (list[second], list[first]);

    /// <summary>
    /// Rows to columns: item j of row i becomes item i of column j. Rows must all be as long as
    /// the first one.
    /// </summary>
    public static IEnumerable<List<T>> Transpose<T>(this IEnumerable<IEnumerable<T>> rows)
    {
        var materialised = rows.Select(row => row.ToList()).ToList();
        if (materialised.Count == 0)
        {
            yield break;
        }

        for (var column = 0; column < materialised[0].Count; column++)
        {
            yield return materialised.Select(row => row[column]).ToList();
        }
    }

    public static IEnumerable<T> ToEnumerable<T>(this T item)
    {
        yield return item;
    }

    /// <summary>
    /// True when the value equals any of the candidates (default equality).
    /// </summary>
    public static bool IsAnyOf<T>(this T value, params T[] candidates) =>
        candidates.Contains(value);

    public static bool IsAnyOf<T>(this T value, IEnumerable<T> candidates) =>
        candidates.Contains(value);
}
