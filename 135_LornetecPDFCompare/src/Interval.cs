using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Lornetec.Utilities.NetStandard.Collections;
using Lornetec.Utilities.NetStandard.Diagnostics;

namespace Lornetec.PDF.Compare
{
    [StructLayout(LayoutKind.Auto)]
    internal readonly struct Interval : IComparable<Interval>
    {
        public int Start { get; }

        public int End { get; }

        /// <summary>
        /// Empty intervals with start equal to end are allowed; start after end fails the assert.
        /// </summary>
        public Interval(int start, int end)
        {
            Assert.That(start <= end, "start <= end");
            Start = start;
            End = end;
        }

        public void Deconstruct(out int left, out int right)
        {
            left = Start;
            right = End;
        }

        /// <summary>
        /// Orders by Start, then by End, which is the key order the skip list relies on.
        /// </summary>
        public int CompareTo(Interval other)
        {
            var result = Start.CompareTo(other.Start);
            return result == 0 ? End.CompareTo(other.End) : result;
        }

        /// <summary>
        /// Provides a lazy enumeration of all the merged intervals in the given SkipList.
        /// </summary>
        /// <param name="intervals">
        /// SkipList of intervals. The keys of the SkipList are used for this function.
        /// </param>
        /// <returns>
        /// Enumerable over the union of the given intervals.
        /// </returns>
        /// <remarks>
        /// <para>
        /// The returned intervals are sorted in increasing order of their starting point.
        /// </para>
        /// <para>
        /// This function should be used once and then discarded. Since this class uses an
        /// enumerator internally a constantly modifying map will result into unexpected
        /// behaviour.
        /// </para>
        /// </remarks>
        public static IEnumerable<Interval> Union(SkipList<Interval> intervals)
        {
            // Merging depends on the keys arriving in ascending Start order. Intervals that only
            // touch, such as [0,3] and [3,5], merge into [0,5].
            if (!intervals.Any()) yield break;

            var (start, end) = intervals.Keys.First();
            foreach (var (nextStart, nextEnd) in intervals.Keys.Skip(1))
            {
                // Given the fact that the intervals are sorted in increasing order we know
                // that nextStart is the biggest starting point we have encountered so far.
                if (nextStart <= end)
                {
                    // In this case the uncovered interval overlaps with the previously
                    // uncovered interval. As a result,
                    //   1. merge the currently uncovered interval with the previously
                    //      uncovered interval,
                    //   2. store the biggest now uncovered interval. This interval is used
                    //      later on to potentially merge it with intervals that overlap
                    //      with it.
                    end = Math.Max(end, nextEnd);
                }
                else
                {
                    // In this case the two intervals do not overlap and, therefore, we need
                    // to return the previously uncovered interval.
                    yield return new Interval(start, end);

                    // After that we simply initialize the new interval that wasn't covered
                    // by the previous interval.
                    (start, end) = (nextStart, nextEnd);
                }
            }

            // Since we need to return the previously uncovered interval in every step above
            // we still need to return the remaining non-covered interval.
            yield return new Interval(start, end);
        }

        /// <summary>
        /// Modified version of the merge part of merge sort, which we use to calculate the
        /// symmetric difference over the input intervals.
        /// </summary>
        /// <param name="first">The first set of intervals.</param>
        /// <param name="second">The second set of intervals.</param>
        /// <returns>
        /// The symmetric difference between the first and the second set of intervals.
        /// </returns>
        public static IEnumerable<Interval> SymmetricDifference(
            ICollection<Interval> first,
            ICollection<Interval> second)
        {
            if (!first.Any())
            {
                foreach (var interval in second)
                {
                    yield return interval;
                }

                yield break;
            }

            if (!second.Any())
            {
                foreach (var interval in first)
                {
                    yield return interval;
                }

                yield break;
            }

            using var eFirst = first.GetEnumerator();
            eFirst.MoveNext();
            var (fStart, fEnd) = eFirst.Current;
            using var eSecond = second.GetEnumerator();
            eSecond.MoveNext();
            var (sStart, sEnd) = eSecond.Current;

            while (true)
            {
                // newEnd is where the part covered by only one input stops: either at the other
                // interval's start or at the first of the two ends.
                var (minStart, maxStart) = fStart < sStart ? (fStart, sStart) : (sStart, fStart);
                var minEnd = Math.Min(fEnd, sEnd);
                var newEnd = Math.Min(maxStart, minEnd);

                if (minStart < newEnd)
                {
                    // After output, both starts move up to newEnd, clipping off the part already
                    // reported.
                    yield return new Interval(minStart, newEnd);
                    fStart = Math.Max(fStart, newEnd);
                    sStart = Math.Max(sStart, newEnd);
                }
                else
                {
                    // The remaining overlap, from maxStart to minEnd, is covered by both inputs,
                    // so it is dropped by moving both starts past it.
                    fStart = minEnd;
                    sStart = minEnd;
                }

                // If the two similar intervals share the end they end up being the same.
                if (fStart == fEnd)
                {
                    if (eFirst.MoveNext())
                    {
                        (fStart, fEnd) = eFirst.Current;
                    }
                    // In case `eFirst` does not have any more values,
                    // we need to continue merging with the remaining values from `eSecond`.
                    else
                    {
                        // Only the leftover of the current interval on the other side is emitted,
                        // since part of it may already be consumed.
                        if (sStart < sEnd)
                        {
                            yield return new Interval(sStart, sEnd);
                        }

                        while (eSecond.MoveNext())
                        {
                            yield return eSecond.Current;
                        }

                        break;
                    }
                }

                // Same as above but for the `eSecond`
                if (sStart == sEnd)
                {
                    if (eSecond.MoveNext())
                    {
                        (sStart, sEnd) = eSecond.Current;
                    }
                    else
                    {
                        if (fStart < fEnd)
                        {
                            yield return new Interval(fStart, fEnd);
                        }

                        while (eFirst.MoveNext())
                        {
                            yield return eFirst.Current;
                        }

                        break;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Marked as flags, though the values are used here as single states.
    /// </summary>
    [Flags]
    internal enum EventType : byte
    {
        Not = 0,
        Open = 1,
        Close = 2
    }
}
