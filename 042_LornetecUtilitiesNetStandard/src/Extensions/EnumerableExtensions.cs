using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Numerics;
using System.Runtime.CompilerServices;

namespace Lornetec.Utilities.NetStandard.Extensions;

public static partial class EnumerableExtensions
{
    private static readonly Random Random = new();

    /// <summary>
    /// Tuple convenience to weaken inputs etc.
    /// </summary>
    /// <param name="items"></param>
    /// <param name="f"></param>
    /// <typeparam name="T"></typeparam>
    /// <typeparam name="TU"></typeparam>
    /// <typeparam name="TR"></typeparam>
    /// <returns></returns>
    public static IEnumerable<TR> Apply<T, TU, TR>(this IEnumerable<(T, TU)> items, Func<T, TU, TR> f)
    {
        // Select is lazy, so f runs only when the result is enumerated and runs again on each
        // enumeration.
        return items.Select(tuple => f(tuple.Item1, tuple.Item2));
    }

    public static IEnumerable<TR> Apply<T, TU, TV, TR>(this IEnumerable<(T, TU, TV)> items, Func<T, TU, TV, TR> f)
    {
        return items.Select(tuple => f(tuple.Item1, tuple.Item2, tuple.Item3));
    }

    /// <summary>
    /// Non-destructive shuffle.
    /// </summary>
    /// <param name="enumerable"></param>
    /// <typeparam name="T"></typeparam>
    /// <returns></returns>
    public static IEnumerable<T> Shuffle<T>(this IEnumerable<T> enumerable)
    {
        // The items are copied into a new list before shuffling, so the source keeps its order;
        // the whole input is materialized at call time.
        var list = enumerable.ToList();
        list.ShuffleInPlace();
        return list;
    }

    /// <summary>
    /// You actually need / want the list, and you're cool destroying it's order. No problem.
    /// Function courtesy of http://en.wikipedia.org/wiki/Fisher%E2%80%93Yates_shuffle
    /// </summary>
    /// <param name="list"></param>
    /// <typeparam name="T"></typeparam>
    public static void ShuffleInPlace<T>(this IList<T> list)
    {
        var n = list.Count;
        while (n > 1)
        {
            n -= 1;
            // k is drawn from 0..n inclusive, so an element may stay where it is; that keeps every
            // ordering equally likely. Lists of 0 or 1 items are left untouched. For Count 3, n=2
            // draws k in 0..2 and n=1 draws k in 0..1.
            var k = Random.Next(n + 1);
            (list[k], list[n]) = (list[n], list[k]);
        }
    }

    /// <summary>
    /// Takes the sequence, ie , three points in a polygon, and creates a hash value for the sequence.
    /// The order of points in the sequence matters, as the same three points in a different order, ie representing a different orientation
    /// of the polygon, do not produce the same hash value.
    /// </summary>
    /// <param name="enumerable"></param>
    /// <typeparam name="T"></typeparam>
    /// <returns></returns>
    public static int SequenceHash<T>(this IEnumerable<T> enumerable)
    {
        // Multiplying by 397 before the XOR makes order count, and it wraps on overflow in an
        // unchecked context. [1,2] gives (0*397)^1=1, then (1*397)^2=399; [2,1] gives 2, then
        // 794^1=795. An empty sequence hashes to 0.
        return enumerable.Aggregate(0, (current, t) => (current * 397) ^ (t?.GetHashCode() ?? 0));
    }

    public static int SequenceHash<T>(this T[] array)
    {
        var hash = 0;
        for (int i = 0, n = array.Length; i < n; i++)
        {
            var t = array[i];
            // A null item contributes -1 here but 0 in the IEnumerable overload, so the same items
            // can hash differently as an array than as a sequence.
            hash = (hash * 397) ^ (t?.GetHashCode() ?? -1);
        }

        return hash;
    }

    public static int SequenceHash(this int[] array)
    {
        var hash = 0;
        for (int i = 0, n = array.Length; i < n; i++)
        {
            hash = (hash * 397) ^ array[i];
        }

        return hash;
    }

    /// <summary>
    /// This function will check, in sequence order, if two sequences of floating point numbers are equal up to an epsilon.
    /// I.E. the first member of first enumerable will be compared to the first member of the second enumerable and so forth.
    /// </summary>
    /// <param name="first"></param>
    /// <param name="second"></param>
    /// <param name="epsilon"></param>
    /// <returns></returns>
    public static bool SequenceAlmostEqual(this IEnumerable<float> first, IEnumerable<float> second,
        float epsilon = 1.469368e-39f)
    {
        // Zip stops at the shorter sequence, so only that many pairs are compared.
        return first.Zip(second, (f, s) => f.AlmostEqual(s, epsilon)).All();
    }

    /// <inheritdoc cref="SequenceAlmostEqual(System.Collections.Generic.IEnumerable{float},System.Collections.Generic.IEnumerable{float},float)"/>
    /// <param name="first"></param>
    /// <param name="second"></param>
    /// <param name="epsilon"></param>
    /// <returns></returns>
    public static bool SequenceAlmostEqual(this IEnumerable<double> first, IEnumerable<double> second,
        double epsilon = 5.180654e-318)
    {
        return first.Zip(second, (f, s) => f.AlmostEqual(s, epsilon)).All();
    }

    /// <inheritdoc cref="SequenceAlmostEqual(System.Collections.Generic.IEnumerable{float},System.Collections.Generic.IEnumerable{float},float)"/>
    /// <param name="first"></param>
    /// <param name="second"></param>
    /// <param name="epsilon"></param>
    /// <returns></returns>
    public static bool SequenceAlmostEqual(this IEnumerable<Complex> first, IEnumerable<Complex> second, double epsilon = 5.180654e-318)
    {
        return first.Zip(second, (f, s) => f.AlmostEqual(s, epsilon)).All();
    }

    public static IEnumerable<T> WhereNotNull<T>(this IEnumerable<T?> enumerable)
    {
        // Cast is needed because Where alone keeps the nullable element type.
        return enumerable.Where(t => t != null).Cast<T>();
    }

    public static IEnumerable<T> WhereHasValue<T>(this IEnumerable<T?> enumerable) where T : struct
    {
        return enumerable.Where(t => t.HasValue).Select(t => t!.Value);
    }

    /// <summary>
    /// Run this on an e.g. array of objects as a single test for whether any of the objects are null (and doesn't do anything more than that on the enumerable).
    /// If the objects are null, throws exception; if the objects are not null, returns the initial enumerable.
    /// </summary>
    /// <param name="enumerable"></param>
    /// <typeparam name="T"></typeparam>
    /// <returns></returns>
    public static IEnumerable<T> AssertAllNotNull<T>(this IEnumerable<T?> enumerable) where T : class
    {
        // The per-item check sits inside Select, so it runs only as the result is enumerated; the
        // collection and array overloads check every item before returning.
        return enumerable.AssertNotNull()!.Select(t => t.AssertNotNull());
    }

    /// <inheritdoc cref="AssertAllNotNull{T}(System.Collections.Generic.IEnumerable{T}?)"/>
    /// <param name="list"></param>
    /// <typeparam name="T"></typeparam>
    /// <returns></returns>
    public static ICollection<T> AssertAllNotNull<T>(this ICollection<T?> list) where T : class
    {
        // Every item is checked before the list is returned, unlike the lazy IEnumerable overload.
        foreach (var item in list.AssertNotNull())
        {
            item.AssertNotNull();
        }

        return list!;
    }

    // For convenience like enumerable.Shape.X.EmptyIfNull().ToList(); etc.
    public static IEnumerable<T> EmptyIfNull<T>(this IEnumerable<T>? list)
    {
        return list is null ? Enumerable.Empty<T>() : list;
    }

    /// <inheritdoc cref="AssertAllNotNull{T}(System.Collections.Generic.IEnumerable{T}?)"/>
    /// <param name="list"></param>
    /// <typeparam name="T"></typeparam>
    /// <returns></returns>
    public static IList<T> AssertAllNotNull<T>(this IList<T?> list) where T : class
    {
        foreach (var item in list.AssertNotNull())
        {
            item.AssertNotNull();
        }

        return list!;
    }

    /// <inheritdoc cref="AssertAllNotNull{T}(System.Collections.Generic.IEnumerable{T}?)"/>
    /// <param name="list"></param>
    /// <typeparam name="T"></typeparam>
    /// <returns></returns>
    public static T?[] AssertAllNotNull<T>(this T?[] list) where T : class
    {
        foreach (var item in list.AssertNotNull())
        {
            item.AssertNotNull();
        }

        return list;
    }

    public static void ForEach<T>(this IEnumerable<T> enumerable, Action<T> action)
    {
        // This runs immediately, unlike Select, and stops at the first exception thrown by the
        // action.
        foreach (var item in enumerable)
        {
            action(item);
        }
    }

    public static IEnumerable<TAccumulate> SelectAggregate<TSource, TAccumulate>(this IEnumerable<TSource> source,
        TAccumulate seed, Func<TAccumulate, TSource, TAccumulate> func)
    {
        var current = seed;
        // The seed is yielded before any item, so the output has one more element than the input:
        // [1,2,3] with seed 0 gives 0,1,3,6. An empty input yields only the seed.
        yield return current;
        foreach (var t in source)
        {
            current = func(current, t);
            yield return current;
        }
    }

    public static IEnumerable<double> SelectAggregate(this IEnumerable<double> source, double seed = 0)
    {
        var current = seed;
        yield return current;
        foreach (var t in source)
        {
            current += t;
            yield return current;
        }
    }

    public static IEnumerable<int> SelectAggregate(this IEnumerable<int> source, int seed = 0)
    {
        var current = seed;
        yield return current;
        foreach (var t in source)
        {
            // int sums wrap on overflow in an unchecked context.
            current += t;
            yield return current;
        }
    }


    public static IEnumerable<float> SelectAggregate(this IEnumerable<float> source, float seed = 0)
    {
        var current = seed;
        yield return current;
        foreach (var t in source)
        {
            current += t;
            yield return current;
        }
    }

    public delegate TResult WithPreviousSelector<in T, out TResult>(T previous, T current);

    public static IEnumerable<TResult> SelectWithPrevious<T, TResult>(this IEnumerable<T> enumerable,
        WithPreviousSelector<T, TResult> selector)
    {
        bool first = true;
        T previous = default!;
        foreach (var item in enumerable)
        {
            // Each item is paired with its predecessor, so n items give n-1 results.
            if (!first)
            {
                yield return selector(previous, item);
            }
            first = false;
            previous = item;
        }
    }

    public static IEnumerable<(T a, T b)> SelectPairwise<T>(this IEnumerable<T> enumerable)
    {
        // n items give n-1 pairs and fewer than two give none: a,b,c gives (a,b),(b,c). The source
        // is enumerated only once.
        using var enumerator = enumerable.GetEnumerator();
        if (!enumerator.MoveNext())
        {
            yield break;
        }

        var previous = enumerator.Current;
        while (enumerator.MoveNext())
        {
            var current = enumerator.Current;
            yield return (previous, current);
            previous = current;
        }
    }

    public static IEnumerable<TU> SelectPairwise<T, TU>(this IEnumerable<T> enumerable, Func<T, T, TU> selector)
    {
        using var enumerator = enumerable.GetEnumerator();
        if (!enumerator.MoveNext())
        {
            yield break;
        }

        var previous = enumerator.Current;
        while (enumerator.MoveNext())
        {
            var current = enumerator.Current;
            yield return selector(previous, current);
            previous = current;
        }
    }

    /// <summary>
    /// n items give n-2 triples: a,b,c,d gives (a,b,c),(b,c,d); fewer than three give none.
    /// </summary>
    public static IEnumerable<(T a, T b, T c)> SelectTriplewise<T>(this IEnumerable<T> enumerable)
    {
        using var enumerator = enumerable.GetEnumerator();
        if (!enumerator.MoveNext())
        {
            yield break;
        }

        var first = enumerator.Current;

        if (!enumerator.MoveNext())
        {
            yield break;
        }

        var second = enumerator.Current;

        while (enumerator.MoveNext())
        {
            var third = enumerator.Current;
            yield return (first, second, third);
            (first, second) = (second, third);
        }
    }

    public static IEnumerable<(T value, int index)> SelectWithIndex<T>(this IEnumerable<T> enumerable, int startIndex = 0)
    {
        int index = startIndex;
        foreach (var item in enumerable)
        {
            // Indices count from startIndex, not from the source's own positions.
            yield return (item, index++);
        }
    }

    /// <summary>
    /// Yield items from a list at indicated indices, in the given order.
    /// </summary>
    /// <param name="collection"></param>
    /// <param name="indices"></param>
    /// <typeparam name="T"></typeparam>
    /// <returns></returns>
    public static IReadOnlyList<T> AtIndices<T>(this List<T> collection, IEnumerable<int> indices)
    {
        // The result is built eagerly. Indices may repeat and come in any order; an index outside
        // the list throws ArgumentOutOfRangeException from the indexer.
        return indices.Select(i => collection[i]).ToList();
    }

    /// <inheritdoc cref="AtIndices{T}(System.Collections.Generic.List{T},System.Collections.Generic.IEnumerable{int})"/>
    /// <param name="collection"></param>
    /// <param name="indices"></param>
    /// <typeparam name="T"></typeparam>
    /// <returns></returns>
    public static IReadOnlyList<T> IReadOnlyList<T>(this IList<T> collection, IEnumerable<int> indices)
    {
        return indices.Select(i => collection[i]).ToList();
    }

    /// <inheritdoc cref="AtIndices{T}(System.Collections.Generic.List{T},System.Collections.Generic.IEnumerable{int})"/>
    /// <param name="enumerable"></param>
    /// <param name="indices"></param>
    /// <typeparam name="T"></typeparam>
    /// <returns></returns>
    public static IReadOnlyList<T> AtIndices<T>(this IEnumerable<T> enumerable, IEnumerable<int> indices)
    {
        // The whole source is copied into a list first, even if only a few indices are asked for.
        return enumerable.ToList().AtIndices(indices);
    }

    /// <summary>
    /// Return the items at all indices not included in `indices`. We won't warn you that some indices are not even in the enumerable.
    /// </summary>
    /// <param name="enumerable"></param>
    /// <param name="indices"></param>
    /// <typeparam name="T"></typeparam>
    /// <returns></returns>
    public static IEnumerable<T> ExceptIndices<T>(this IEnumerable<T> enumerable, HashSet<int> indices)
    {
        // This is lazy and holds onto the set, so changes to the set before enumeration change the
        // result. Indices beyond the sequence simply match nothing.
        return enumerable.Where((t, i) => !indices.Contains(i));
    }

    public static IEnumerable<T> ExceptIndices<T>(this IEnumerable<T> enumerable, IEnumerable<int> indices)
    {
        // The indices are copied into a new set at call time, so later changes to the source of
        // indices have no effect.
        return enumerable.ExceptIndices(new HashSet<int>(indices));
    }

    /// <summary>
    /// ToDictionary throws ArgumentException on a duplicate key; use ToDictionaryIgnoringDoubles
    /// when repeats are expected.
    /// </summary>
    public static Dictionary<T1, T2> DictionaryFromTuples<T1, T2>(this IEnumerable<Tuple<T1, T2>> enumerable) =>
        enumerable.ToDictionary(t => t.Item1, t => t.Item2);

    public static Dictionary<T1, List<T2>> DictionaryFromGrouping<T1, T2>(this IEnumerable<IGrouping<T1, T2>> enumerable) =>
        enumerable.ToDictionary(t=>t.Key, t => t.ToList());

    /// <summary>
    /// Create a dictionary from a sequence of groupings, where you can supply a group selector function that can be useful for reducing the values via Select/Average/etc.
    /// </summary>
    /// <param name="enumerable"></param>
    /// <param name="groupSelector"></param>
    /// <typeparam name="TKey"></typeparam>
    /// <typeparam name="TSource"></typeparam>
    /// <typeparam name="TResult"></typeparam>
    /// <returns></returns>
    public static Dictionary<TKey, TResult> DictionaryFromGrouping<TKey, TSource, TResult>(
        this IEnumerable<IGrouping<TKey, TSource>> enumerable, Func<IGrouping<TKey, TSource>, TResult> groupSelector)
    {
        return enumerable.ToDictionary(t => t.Key, groupSelector);
    }

    /// <summary>
    /// It's like ToDictionary but if there are keys being overwritten, you don't care. We tolerate dupes by ignoring them.
    /// </summary>
    /// <param name="enumerable"></param>
    /// <param name="keySelector"></param>
    /// <param name="valueSelector"></param>
    /// <typeparam name="TSource"></typeparam>
    /// <typeparam name="TKey"></typeparam>
    /// <typeparam name="TVal"></typeparam>
    /// <returns></returns>
    public static Dictionary<TKey, TVal> ToDictionaryIgnoringDoubles<TSource, TKey, TVal>(this IEnumerable<TSource> enumerable, Func<TSource, TKey> keySelector,
        Func<TSource, TVal> valueSelector)
    {
        var dict = new Dictionary<TKey, TVal>();
        foreach (var item in enumerable)
        {
            var key = keySelector(item);
            // The indexer overwrites, so for a repeated key the last item wins. A null key still
            // throws ArgumentNullException.
            dict[key] = valueSelector(item);
        }

        return dict;
    }

    public static Dictionary<TKey, TSource> ToDictionaryIgnoringDoubles<TSource, TKey>(this IEnumerable<TSource> enumerable, Func<TSource, TKey> keySelector)
    {
        var dict = new Dictionary<TKey, TSource>();
        foreach (var item in enumerable)
        {
            var key = keySelector(item);
            dict[key] = item;
        }

        return dict;
    }

    /// <inheritdoc cref="ToDictionaryIgnoringDoubles{TSource,TKey,TVal}(System.Collections.Generic.IEnumerable{TSource},System.Func{TSource,TKey},System.Func{TSource,TVal})"/>
    public static Dictionary<TKey, TValue> ToDictionaryIgnoringDoubles<TKey, TValue>(this IEnumerable<
        (TKey key, TValue value)> enumerable)
    {
        var dict = new Dictionary<TKey, TValue>();
        foreach (var (key, value) in enumerable)
        {
            dict[key] = value;
        }

        return dict;
    }

    /// <summary>
    /// Like ToDictionary, but the result is sorted by key and a later element with a duplicate key overwrites the earlier one.
    /// </summary>
    /// <param name="enumerable"></param>
    /// <param name="keySelector"></param>
    /// <typeparam name="T"></typeparam>
    /// <typeparam name="TKey"></typeparam>
    /// <returns></returns>
    public static SortedDictionary<TKey, T> ToSortedDictionary<T, TKey>(this IEnumerable<T> enumerable,
        Func<T, TKey> keySelector)
    {
        // Keys are ordered with the default comparer, so TKey needs an ordering; a repeated key
        // keeps the last item.
        var dict = new SortedDictionary<TKey, T>();
        foreach (var item in enumerable)
        {
            var key = keySelector(item);
            dict[key] = item;
        }

        return dict;
    }

    /// <inheritdoc cref="ToDictionaryIgnoringDoubles{TSource,TKey,TVal}(System.Collections.Generic.IEnumerable{TSource},System.Func{TSource,TKey},System.Func{TSource,TVal})"/>
    /// <inheritdoc cref="ToSortedDictionary{T,TKey}"/>
    public static SortedDictionary<TKey, TValue> ToSortedDictionary<T, TKey, TValue>(this IEnumerable<T> enumerable,
        Func<T, TKey> keySelector, Func<T, TValue> valueSelector)
    {
        var dict = new SortedDictionary<TKey, TValue>();
        foreach (var item in enumerable)
        {
            var key = keySelector(item);
            dict[key] = valueSelector(item);
        }

        return dict;
    }

    public static SortedDictionary<TKey, TValue> ToSortedDictionary<TKey, TValue>(
        this IEnumerable<KeyValuePair<TKey, TValue>> enumerable)
    {
        var dict = new SortedDictionary<TKey, TValue>();
        foreach (var kv in enumerable)
        {
            dict[kv.Key] = kv.Value;
        }

        return dict;
    }

    public static IEnumerable<IGrouping<TKey, int>> GroupEqualIndices<TKey>(this IEnumerable<TKey> keyEnumerable)
    {
        // GroupBy keeps groups in the order each key first appears and indices ascending within a
        // group: keys x,y,x give x:{0,2} and y:{1}.
        return keyEnumerable.Select((key, index2) => new KeyValuePair<TKey, int>(key, index2)).GroupBy(kv => kv.Key, kv=>kv.Value);
    }

    public interface IExtendedGrouping<out TKey, out TElement> : IGrouping<TKey, TElement>
    {
        int Index { get; }
        bool HasPrevious { get; }
    }

    private class ExtendedGrouping<TKey, TElement> : IExtendedGrouping<TKey, TElement>
    {
        public IEnumerator<TElement> GetEnumerator()
        {
            return Elements.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public TKey Key
        {
            get;
            init;
        }

        public HashSet<TElement> Elements
        {
            get;
            init;
        } = new();

        public int Index { get; internal set; }
        public bool HasPrevious { get; internal set; }
    }

    public static IEnumerable<IExtendedGrouping<TKey, T>> GroupAdjacentBy<T, TKey>(this IEnumerable<T> enumerable,
        Func<T, TKey> keySelector)
    {
        return GroupAdjacentBy(enumerable, keySelector, t => t);
    }

    public static IEnumerable<IExtendedGrouping<TKey, TValue>> GroupAdjacentBy<T, TKey, TValue>(
        this IEnumerable<T> enumerable, Func<T, TKey> keySelector, Func<T, TValue> valueSelector)
    {
        var current = new EnumerableExtensions.ExtendedGrouping<TKey, TValue>
        {
            Key = default!,
            Index = -1,
            HasPrevious = false
        };
        var index = 0;
        foreach (var t in enumerable)
        {
            var key = keySelector(t);
            var value = valueSelector(t);
            if (current.Index < 0 || !Equals(current.Key, key))
            {
                // A group is yielded only once a different key arrives, so it is complete when the
                // caller sees it; the last run is flushed after the loop.
                if (current.Index >= 0)
                {
                    yield return current;
                }

                current = new EnumerableExtensions.ExtendedGrouping<TKey, TValue>
                {
                    Key = key,
                    Index = index,
                    HasPrevious = current.Index >= 0
                };
            }

            // Elements is a HashSet, so a value repeated within one run is stored once and the
            // run's values keep no guaranteed order.
            current.Elements.Add(value);
            index++;
        }

        if (current.Index >= 0)
        {
            yield return current;
        }
    }

    public static IEnumerable<IReadOnlyList<T>> GroupAdjacent<T>(this IEnumerable<T> enumerable,
        Func<T, T, bool> isEqual)
    {
        var group = new List<T>();
        foreach (var t in enumerable)
        {
            // Each item is compared with the last item of the current group, not the first, so
            // chains join up: with |a-b|<=1 the input 1,2,3 forms one group. An empty input yields
            // no group.
            if (group.Count == 0 || isEqual(group[^1], t))
            {
                group.Add(t);
            }
            else
            {
                yield return group;
                // A new list is started rather than clearing the old one, so groups already handed
                // to the caller are not changed afterwards.
                group = new List<T> {t};
            }
        }

        if (group.Count > 0)
        {
            yield return group;
        }
    }

    public static IEnumerable<IGrouping<TU, T>> GroupAdjacent<T, TU>(this IEnumerable<T> enumerable,
        Func<T, TU?> key) where TU : IEquatable<TU>
    {
        return GroupAdjacent(enumerable, key, (t, u) => u is null ? t is null : u.Equals(t));
    }


    private class EmptyGrouping<TKey, TElement> : IGrouping<TKey, TElement>
    {
        public IEnumerator<TElement> GetEnumerator()
        {
            yield break;
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public TKey Key { get; }
    }
    /// <summary>
    /// Groups adjacent elements whose enum keys are equal.
    /// </summary>
    /// <param name="enumerable"></param>
    /// <param name="key"></param>
    /// <typeparam name="T"></typeparam>
    /// <typeparam name="TU"></typeparam>
    /// <returns></returns>
    public static IEnumerable<IGrouping<TU, T>> GroupAdjacentEnum<T, TU>(this IEnumerable<T> enumerable,
        Func<T, TU?> key) where TU : Enum
    {
        var boxed = new List<object?>();

        object? Key(T element)
        {
            object? result = null;
            var o = key(element);
            var match = boxed.SelectWithIndex().Where(tuple => tuple.value != null && o != null && tuple.value.GetType() == o.GetType()).Select(t=> (int?)t.index).FirstOrDefault();
            if (match == null)
            {
                if (o != null)
                {
                    boxed.Add(o);
                }
                result = o;
            }

            return EqualityTester(result, o) ? result : o;
        }

        bool EqualityTester(object? o1, object? o2)
        {
            return o1 is not null && o2 is not null &&
                   o1.GetType() == o2.GetType() && (o1.GetHashCode() == o2.GetHashCode());
        }

        foreach (var g in enumerable.GroupAdjacent(Key, EqualityTester))
        {
            var firstElem = g.FirstOrDefault();
            if (boxed.Contains(firstElem))
            {
                yield return new GroupingWrapper<TU, T>((TU?)(object?) firstElem, g);
            }
            else
            {
                yield return new EmptyGrouping<TU, T>();
            }
        }
    }

    /// <returns>How many times the key changes between adjacent elements.</returns>
    public static int CountChanges<T, TKey>(this IEnumerable<T> enumerable, Func<T, TKey> keySelector)
    {
        using var current = enumerable.GetEnumerator();
        if (!current.MoveNext())
        {
            return 0;
        }

        var value = current.Current;
        if (!current.MoveNext())
        {
            return 0;
        }

        var changes = 0;

        // firstKey moves only when the key changes, so each item is compared with the previous
        // item's key. Keys a,a,b,a give 2. Fewer than two items give 0.
        var firstKey = keySelector(value);
        do
        {
            var secondKey = keySelector(current.Current);

            if (!Equals(firstKey, secondKey))
            {
                changes++;
                firstKey = secondKey;
            }
        } while (current.MoveNext());


        return changes;
    }

    public static int CountChanges<T>(this IEnumerable<T> enumerable, Func<T, bool> keySelector)
    {
        using var current = enumerable.GetEnumerator();
        if (!current.MoveNext())
        {
            return 0;
        }

        var value = current.Current;
        if (!current.MoveNext())
        {
            return 0;
        }

        var changes = 0;

        var firstKey = keySelector(value);
        do
        {
            var secondKey = keySelector(current.Current);

            if (firstKey != secondKey)
            {
                changes++;
                firstKey = secondKey;
            }
        } while (current.MoveNext());


        return changes;
    }


    public static int CountChanges<T>(this IEnumerable<T> enumerable)
    {
        using var current = enumerable.GetEnumerator();
        if (!current.MoveNext())
        {
            return 0;
        }

        var changes = 0;
        var first = current.Current;
        while (current.MoveNext())
        {
            var second = current.Current;
            // Equals(object, object) boxes value types and treats two nulls as equal. Values
            // x,x,y,x give 2.
            if (!Equals(first, second))
            {
                changes++;
                first = second;
            }
        }

        return changes;
    }

    public static int CountChanges(this IEnumerable<bool> enumerable)
    {
        using var current = enumerable.GetEnumerator();
        if (!current.MoveNext())
        {
            return 0;
        }

        var changes = 0;
        var first = current.Current;
        while (current.MoveNext())
        {
            var second = current.Current;
            if (first != second)
            {
                changes++;
            }

            first = second;
        }

        return changes;
    }

    public static IOrderedEnumerable<T1> Ordered<T1>(this IEnumerable<T1> enumerable)
    {
        // OrderBy uses the default comparer and is stable, so equal items keep their source order.
        return enumerable.OrderBy(t => t);
    }

    public struct IndexedValue<T>
    {
        public T Value;
        public int Index;
    }

    public static IEnumerable<IndexedValue<T>> Indexed<T>(this IEnumerable<T> enumerable)
    {
        return enumerable.Select((value, index) => new IndexedValue<T>
        {
            Value = value,
            Index = index
        });
    }

    /// <summary>
    /// Example usage:
    ///
    /// public IReadOnlyCollection{Player} Players => players.ToReadOnlyCollection();
    /// </summary>
    /// <param name="enumerable"></param>
    /// <typeparam name="T"></typeparam>
    /// <returns></returns>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static ReadOnlyCollection<T> ToReadOnlyCollection<T>(this IEnumerable<T> enumerable) =>
        enumerable as ReadOnlyCollection<T> ?? enumerable.ToList().AsReadOnly();

    public static ReadOnlyObservableCollection<T> ToReadOnlyObservableCollection<T>(this IEnumerable<T> enumerable) =>
        enumerable as ReadOnlyObservableCollection<T> ?? new ReadOnlyObservableCollection<T>(new ObservableCollection<T>(enumerable));

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static IReadOnlyCollection<T> AsReadOnly<T>(this ICollection<T> collection) =>
        collection as IReadOnlyCollection<T> ?? new ReadOnlyCollectionAdapter<T>(collection);

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static IReadOnlyCollection<T> AsCollection<T>(this IEnumerable<T> enumerable) =>
        enumerable as IReadOnlyCollection<T> ?? enumerable.ToList();

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static IReadOnlyList<T> AsReadOnlyList<T>(this IEnumerable<T> enumerable) =>
        enumerable as IReadOnlyList<T> ?? enumerable.ToList();

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static List<T> AsList<T>(this IEnumerable<T> enumerable) => enumerable as List<T> ?? enumerable.ToList();

    public static HashSet<T> AsHashSet<T>(this IEnumerable<T> enumerable) =>
        enumerable as HashSet<T> ?? new HashSet<T>(enumerable);

    public static TOutput Partition<T, TOutput>(this IEnumerable<T> enumerable,
        Predicate<T> belongsInFirstPartition, Func<IEnumerable<T>, IEnumerable<T>, TOutput> outputSelector)
    {
        var firstPartition = new List<T>();
        var secondPartition = new List<T>();
        foreach (var element in enumerable)
        {
            (belongsInFirstPartition(element) ? firstPartition : secondPartition).Add(element);
        }

        return outputSelector(firstPartition, secondPartition);
    }
}
