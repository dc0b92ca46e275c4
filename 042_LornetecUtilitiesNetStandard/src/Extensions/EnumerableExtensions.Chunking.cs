/*
 * Splits a sequence into runs of adjacent elements that share a key or pass a pairwise test, puts
 * a separator between sequences, and merges two sorted sequences. Each method is a lazy iterator
 * that walks its source once with one enumerator, so no work happens until the result is
 * enumerated. An unsorted source therefore gives runs, not full groups. The run-splitting methods
 * fill a list for the current run, hand it out when the run ends, start a fresh list, and emit the
 * last run after the loop.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Lornetec.Utilities.NetStandard.Extensions
{
    public static partial class EnumerableExtensions
    {
        /// <summary>
        /// Compares each element with the one just before it, not with the first of the run, so a
        /// non-transitive test can chain. With |a-b|&lt;=1 on 1,2,3,5 the runs are [1,2,3] and [5].
        /// An empty source yields nothing.
        /// </summary>
        public static IEnumerable<IReadOnlyList<T>> ChunkBy<T>(
            this IEnumerable<T> enumerable, Func<T, T, bool> isEqual)
        {
            using (var enumerator = enumerable.GetEnumerator())
            {
                if (enumerator.MoveNext())
                {
                    var chunk = new List<T> { enumerator.Current };
                    var previous = enumerator.Current;

                    while (enumerator.MoveNext())
                    {
                        var current = enumerator.Current;
                        if (!isEqual(previous, current))
                        {
                            yield return chunk.AsReadOnly();
                            // A new list is started instead of clearing the old one, because the
                            // caller still holds the list that was just yielded.
                            chunk = new List<T>();
                        }

                        chunk.Add(current);
                        previous = current;
                    }

                    if (chunk.Any())
                        yield return chunk;
                }
            }
        }

        /// <summary>
        /// Calls key once per element and labels each run with its key; keys are compared with the
        /// static Equals, so two null keys count as equal.
        /// </summary>
        public static IEnumerable<IGrouping<TU, T>> ChunkByEquatable<T, TU>(
            this IEnumerable<T> enumerable, Func<T, TU> key) where TU : IEquatable<TU>
        {
            using (var enumerator = enumerable.GetEnumerator())
            {
                if (enumerator.MoveNext())
                {
                    var chunk = new List<T> { enumerator.Current };
                    var previous = key(enumerator.Current);

                    while (enumerator.MoveNext())
                    {
                        var current = key(enumerator.Current);
                        if (!Equals(previous, current))
                        {
                            // previous still holds the key of the run that just ended, so the
                            // group is labelled before previous moves on.
                            yield return new Grouping<TU, T>(previous, chunk);
                            chunk = new List<T>();
                        }

                        chunk.Add(enumerator.Current);
                        previous = current;
                    }

                    if (chunk.Any())
                        yield return new Grouping<TU, T>(previous, chunk);
                }
            }
        }

        /// <summary>
        /// Starts from default(TKey) and an empty list instead of reading the first element apart.
        /// If the first key equals the default (0 for int keys), the key stays and the element
        /// joins the empty list. Keys 0,0,1,0 give runs 0:[2 items], 1:[1 item], 0:[1 item].
        /// </summary>
        public static IEnumerable<IExtendedGrouping<TKey, T>> ChunkBy<T, TKey>(
            this IEnumerable<T> enumerable, Func<T, TKey> keySelector)
        {
            var key = default(TKey);
            var chunk = new List<T>();

            using (var enumerator = enumerable.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    var item = enumerator.Current;
                    var tempKey = keySelector(item);
                    if (!object.Equals(tempKey, key))
                    {
                        // Skips the empty starting list, so no group is made for the default key
                        // before any element is read.
                        if (chunk.Any())
                            yield return new Grouping<TKey, T>(key, chunk);
                        chunk = new List<T>();
                        key = tempKey;
                    }

                    chunk.Add(item);
                }
            }

            if (chunk.Any())
                yield return new Grouping<TKey, T>(key, chunk);
        }

        /// <summary>
        /// Same as the key-only overload, but each group holds the result of valueSelector instead
        /// of the element.
        /// </summary>
        public static IEnumerable<IExtendedGrouping<TKey, TValue>> ChunkBy<T, TKey, TValue>(
            this IEnumerable<T> enumerable, Func<T, TKey> keySelector, Func<T, TValue> valueSelector)
        {
            var key = default(TKey);
            var chunk = new List<TValue>();

            using (var enumerator = enumerable.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    var item = enumerator.Current;
                    var tempKey = keySelector(item);
                    var tempValue = valueSelector(item);
                    if (!object.Equals(tempKey, key))
                    {
                        if (chunk.Any())
                            yield return new Grouping<TKey, TValue>(key, chunk);

                        chunk = new List<TValue>();
                        key = tempKey;
                    }

                    chunk.Add(tempValue);
                }
            }

            if (chunk.Any())
                yield return new Grouping<TKey, TValue>(key, chunk);
        }

        /// <summary>
        /// Same run logic as ChunkByEquatable, with keys limited to enum types.
        /// </summary>
        public static IEnumerable<IGrouping<TU, T>> ChunkByEnum<T, TU>(
            this IEnumerable<T> enumerable, Func<T, TU> key) where TU : Enum
        {
            using (var enumerator = enumerable.GetEnumerator())
            {
                if (enumerator.MoveNext())
                {
                    var chunk = new List<T> { enumerator.Current };
                    var previous = key(enumerator.Current);

                    while (enumerator.MoveNext())
                    {
                        var current = key(enumerator.Current);
                        if (!Equals(previous, current))
                        {
                            yield return new Grouping<TU, T>(previous, chunk);
                            chunk = new List<T>();
                        }

                        chunk.Add(enumerator.Current);
                        previous = current;
                    }

                    if (chunk.Any())
                        yield return new Grouping<TU, T>(previous, chunk);
                }
            }
        }

        /// <summary>
        /// Rather than splitting, this puts a one-element sequence holding separator between
        /// consecutive inner sequences: [[a,b],[c],[d]] with x gives [a,b], [x], [c], [x], [d]. The
        /// first item is yielded alone so nothing comes before it.
        /// </summary>
        public static IEnumerable<IEnumerable<T>> ChunkBy<T>(
            this IEnumerable<IEnumerable<T>> items, T separator)
        {
            var separatorArray = new[] { separator };
            using (var enumerator = items.GetEnumerator())
            {
                if (enumerator.MoveNext())
                    yield return enumerator.Current;

                while (enumerator.MoveNext())
                {
                    yield return separatorArray;
                    yield return enumerator.Current;
                }
            }
        }

        /// <summary>
        /// Merges two sequences that must each already be sorted by cmp, yielding the smaller head
        /// and advancing only that side. Left 1,3 and right 2,3 give 1,2,3,3.
        /// </summary>
        public static IEnumerable<T> Merge<T>(
            this IEnumerable<T> left, IEnumerable<T> right, IComparer<T> cmp)
        {
            using (var le = left.GetEnumerator())
            using (var re = right.GetEnumerator())
            {
                var lany = le.MoveNext();
                var rany = re.MoveNext();

                while (lany && rany)
                {
                    // Using <= 0 takes the left element on ties, so equal items keep
                    // left-before-right order.
                    if (cmp.Compare(le.Current, re.Current) <= 0)
                    {
                        yield return le.Current;
                        lany = le.MoveNext();
                    }
                    else
                    {
                        yield return re.Current;
                        rany = re.MoveNext();
                    }
                }

                // Once one side runs out, the rest of the other is copied unchanged.
                while (lany)
                {
                    yield return le.Current;
                    lany = le.MoveNext();
                }

                while (rany)
                {
                    yield return re.Current;
                    rany = re.MoveNext();
                }
            }
        }
    }
}
