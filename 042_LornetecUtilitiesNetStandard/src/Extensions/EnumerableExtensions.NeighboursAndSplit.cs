using System;
using System.Collections.Generic;
using System.Linq;

namespace Lornetec.Utilities.NetStandard.Extensions
{
    public static partial class EnumerableExtensions
    {
        /**
         * <para>
         * Given <c>[1, 2, 3, 4, 5]</c>,
         * produces <c>[(null, 1, 2), (1, 2, 3), (2, 3, 4), (3, 4, 5), (4, 5, null)]</c>.
         * </para>
         */
        public static IEnumerable<(T? Previous, T Current, T? Next)> WithPreviousAndNext<T>(this IEnumerable<T> enumerable)
        {
            // For value-type T the missing neighbours are default(T), e.g. 0 for int, not null.
            var previous = default(T);
            var current = default(T);
            // This flag marks that an element has been read, because a default-valued element
            // cannot signal that. Empty input yields nothing, and a single element x yields
            // (default, x, default).
            var hasCurrent = false;

            foreach (var next in enumerable)
            {
                if (hasCurrent)
                {
                    // Each element is yielded one step late, once its next element is known.
                    yield return (previous, current!, next);
                    previous = current;
                }

                current = next;
                hasCurrent = true;
            }

            // Yield the trailing "previous" and the end-of-enumeration "next"
            // (which remains `default` = `null`), then return from the iterator.
            if (hasCurrent)
            {
                yield return (previous, current!, default);
            }
        }

        public static IEnumerable<(T Element, int Index)> WithIndices<T>(this IEnumerable<T> enumerable, int startIndex = 0)
        {
            // With startIndex 1, [a, b] gives [(a, 1), (b, 2)].
            var index = startIndex;

            foreach (var element in enumerable)
            {
                yield return (
                    element,
                    index
                );
                index++;
            }
        }

        /**
         * Applies <paramref name="selector"/> to each pair of consecutive elements.
         * Given <c>[1, 2, 3]</c>, produces <c>[selector(1, 2), selector(2, 3)]</c>.
         */
        public static IEnumerable<TResult> WithPrevious<T, TResult>(this IEnumerable<T> enumerable, WithPreviousSelector<T, TResult> selector)
        {
            // The using block disposes the enumerator even if the caller stops early.
            using (var enumerator = enumerable.GetEnumerator())
            {
                // Fewer than two elements yield nothing.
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
        }

        /**
         * Starts a new list before each element for which <paramref name="predicate"/>,
         * given the previous and the current element, returns <c>true</c>.
         */
        public static IEnumerable<List<T>> Split<T>(this IEnumerable<T> enumerable, SplitPredicate<T> predicate)
        {
            var list = new List<T>();
            var previous = default(T);
            foreach (var current in enumerable)
            {
                // The Count check means predicate is never called for the first element, so the
                // default previous is never passed in.
                if (list.Count > 0 && predicate(previous, current))
                {
                    yield return list;
                    // A fresh list after each yield keeps already yielded lists unchanged, so
                    // callers may keep them.
                    list = new List<T>();
                }

                list.Add(current);
                previous = current;
            }

            // Empty input yields nothing, and input that ends on a split yields no trailing empty
            // list.
            if (list.Any())
            {
                yield return list;
            }
        }

        /**
         * Ends the current list after each element for which <paramref name="predicate"/> returns <c>true</c>.
         */
        public static IEnumerable<List<T>> Split<T>(this IEnumerable<T> enumerable, Func<T, bool> predicate)
        {
            var list = new List<T>();
            foreach (var element in enumerable)
            {
                list.Add(element);

                if (predicate(element))
                {
                    yield return list;
                    list = new List<T>();
                }
            }

            if (list.Any())
            {
                yield return list;
            }
        }

        /**
         * Ends the current list after each element for which <paramref name="predicate"/>,
         * given the element and its index, returns <c>true</c>.
         */
        public static IEnumerable<List<T>> Split<T>(this IEnumerable<T> enumerable, Func<T, int, bool> predicate)
        {
            var list = new List<T>();
            var index = 0;
            foreach (var element in enumerable)
            {
                list.Add(element);

                // The index counts every element from 0, not positions within the current list.
                if (predicate(element, index))
                {
                    yield return list;
                    list = new List<T>();
                }
                index++;
            }

            if (list.Any())
            {
                yield return list;
            }
        }

        /**
         * Ends the current list before each element for which <paramref name="predicate"/> returns <c>true</c>.
         */
        public static IEnumerable<List<T>> SplitBefore<T>(this IEnumerable<T> enumerable, Func<T, bool> predicate)
        {
            var list = new List<T>();
            foreach (var element in enumerable)
            {
                // A match on the first element yields an empty list first. Later matches always
                // yield non-empty lists.
                if (predicate(element))
                {
                    yield return list;
                    list = new List<T>();
                }

                list.Add(element);
            }

            if (list.Any())
            {
                yield return list;
            }
        }

        /**
         * Ends the current list before each element for which <paramref name="predicate"/> returns <c>true</c>.
         */
        public static IEnumerable<List<T>> SplitAtStart<T>(this IEnumerable<T> enumerable, Func<T, bool> predicate)
        {
            var list = new List<T>();
            foreach (var element in enumerable)
            {
                // A match on the first element yields an empty list first. Later matches always
                // yield non-empty lists.
                if (predicate(element))
                {
                    yield return list;
                    list = new List<T>();
                }

                list.Add(element);
            }

            if (list.Any())
            {
                yield return list;
            }
        }
    }
}
