/*
 * Sliding-window and running-total helpers over sequences: fixed-size windows with optional
 * partial windows at the edges, a random ordered sample of known size, running aggregates and
 * sums, and adjacent pairs and triples. Every method is a lazy iterator, so nothing runs until
 * enumeration, and each enumeration walks the source again.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Lornetec.Utilities.NetStandard.Extensions
{
    /// <summary>
    /// Encapsulates extension used for handling IEnumerables and similar functionality
    /// </summary>
    public static partial class EnumerableExtensions
    {
        public static IEnumerable<T[]> ToNGrams<T>(
            this IEnumerable<T> enumerable,
            int n,
            bool yieldShorterNGramsAtEdges)
        {
            // The queue holds the current window. After the first full window, each new item
            // pushes out the oldest, so the window size stays at n.
            var queue = new Queue<T>();
            var hadFullNGram = false;
            var lengthSoFar = 0;
            foreach (var item in enumerable)
            {
                queue.Enqueue(item);
                if (hadFullNGram)
                {
                    queue.Dequeue();
                    yield return queue.ToArray();
                    continue;
                }

                lengthSoFar++;
                if (lengthSoFar == n)
                {
                    hadFullNGram = true;
                    yield return queue.ToArray();
                    continue;
                }

                // The windows yielded here are the growing prefixes before the first full window,
                // e.g. n=3 over a,b,c,d gives [a],[a,b] and then [a,b,c].
                if (!yieldShorterNGramsAtEdges)
                {
                    continue;
                }

                yield return queue.ToArray();
            }

            // Without edge windows, a source shorter than n yields nothing.
            if (!yieldShorterNGramsAtEdges)
            {
                yield break;
            }

            // The last window was already yielded, so the oldest item is dropped first. For
            // a,b,c,d with n=3 this leaves [c,d] and then [d]. For a,b with n=3 it leaves only
            // [b].
            if (queue.Count > 0)
            {
                queue.Dequeue();
            }

            while (queue.Count > 0)
            {
                yield return queue.ToArray();
                queue.Dequeue();
            }
        }

        /// <summary>
        /// items is taken as the source's length and size as the sample count. Each item is kept
        /// with probability remainingToSample/remainingSeen, so items=4 and size=2 keeps the first
        /// with chance 2/4, and survivors stay in source order.
        /// </summary>
        public static IEnumerable<T> WithReservoirSampling<T>(
            this IEnumerable<T> enumerable,
            int items,
            int size)
        {
            // A new Random is made for each enumeration, so enumerating twice can give different
            // samples.
            var random = new Random();
            int remainingSeen = items;
            int remainingToSample = size;
            foreach (var item in enumerable)
            {
                // Once the items left equal the picks left, every remaining item is kept. Once no
                // picks are left, the test is always true and the rest are skipped.
                if (remainingSeen > remainingToSample && random.NextDouble() * remainingSeen >= remainingToSample)
                {
                    remainingSeen--;
                    continue;
                }

                yield return item;
                remainingToSample--;
                remainingSeen--;
            }
        }

        /// <summary>
        /// The seed is yielded first, so the output has one more element than the source, and an
        /// empty source yields only the seed.
        /// </summary>
        public static IEnumerable<TAccumulate> Scan<TSource, TAccumulate>(
            this IEnumerable<TSource> source,
            TAccumulate seed,
            Func<TAccumulate, TSource, TAccumulate> func)
        {
            var aggregate = seed;
            yield return aggregate;
            foreach (var item in source)
            {
                aggregate = func(aggregate, item);
                yield return aggregate;
            }
        }

        /// <summary>
        /// For example, 1,2,3 gives 0,1,3,6.
        /// </summary>
        public static IEnumerable<double> CumulativeSum(this IEnumerable<double> source, double seed = 0) =>
            source.Scan(seed, (current, item) => current + item);

        public static IEnumerable<int> CumulativeSum(this IEnumerable<int> source, int seed = 0) =>
            source.Scan(seed, (current, item) => current + item);

        public static IEnumerable<float> CumulativeSum(this IEnumerable<float> source, float seed = 0) =>
            source.Scan(seed, (current, item) => current + item);

        /// <summary>
        /// Each tuple holds an item and the item after it, in that order. A source with fewer than
        /// two items yields nothing.
        /// </summary>
        public static IEnumerable<(T current, T next)> Behind<T>(this IEnumerable<T> enumerable)
        {
            using (var enumerator = enumerable.GetEnumerator())
            {
                bool isFirst = true;
                T last = default;
                while (enumerator.MoveNext())
                {
                    var current = enumerator.Current;
                    if (isFirst)
                    {
                        isFirst = false;
                    }
                    else
                    {
                        yield return (last, current);
                    }

                    last = current;
                }
            }
        }

        /// <summary>
        /// The selector gets the earlier item first, e.g. subtraction over 1,4,9 with (a,b)=&gt;b-a
        /// gives 3,5.
        /// </summary>
        public static IEnumerable<TU> PairwiseSelect<T, TU>(
            this IEnumerable<T> enumerable,
            Func<T, T, TU> selector)
        {
            bool isFirst = true;
            T last = default;
            using (var enumerator = enumerable.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    var current = enumerator.Current;
                    if (isFirst)
                    {
                        isFirst = false;
                    }
                    else
                    {
                        yield return (selector(last, current));
                    }

                    last = current;
                }
            }
        }

        /// <summary>
        /// Yields each run of three consecutive items, e.g. a,b,c,d gives (a,b,c) and (b,c,d).
        /// Fewer than three items yield nothing.
        /// </summary>
        public static IEnumerable<(T last, T current, T next)> Trio<T>(this IEnumerable<T> enumerable)
        {
            using (var enumerator = enumerable.GetEnumerator())
            {
                if (!enumerator.MoveNext())
                {
                    yield break;
                }

                var last = enumerator.Current;
                if (!enumerator.MoveNext())
                {
                    yield break;
                }

                var current = enumerator.Current;
                T next;
                while (enumerator.MoveNext())
                {
                    next = enumerator.Current;
                    yield return (last, current, next);
                    last = current;
                    current = next;
                }
            }
        }
    }
}
