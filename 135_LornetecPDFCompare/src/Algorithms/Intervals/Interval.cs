namespace Lornetec.PDF.Compare.Algorithms.Intervals;

using System;
using System.Collections.Generic;
using System.Linq;
using Lornetec.Utilities.NetStandard.Collections;
using Lornetec.Utilities.NetStandard.Diagnostics;

/// <summary>
/// Inclusive bounds of integer coordinates.
/// </summary>
/// <remarks><para><see cref="Start"/> is never greater than <see cref="End"/>.</para></remarks>
internal readonly struct Interval : IComparable<Interval>
{
    /// <summary>
    /// Coordinate found at the start of the bounds (inclusive).
    /// </summary>
    private readonly int start;


    /// <summary>
    /// Coordinate found at the end of the bounds (inclusive).
    /// </summary>
    private readonly int end;


    /// <summary>
    /// Coordinate found at the start of the bounds (inclusive).
    /// </summary>
    public int Start => this.start;


    /// <summary>
    /// Coordinate found at the end of the bounds (inclusive).
    /// </summary>
    public int End => this.end;


    /// <param name="start">Coordinate found at the start of the bounds, inclusive.</param>
    /// <param name="end">Coordinate found at the end of the bounds, inclusive.</param>
    public Interval(int start, int end)
    {
        // A failed assertion leaves whatever enforcement applies to Assert.That. Every caller is
        // expected to pass start no greater than end.
        Assert.That(start <= end, "start <= end");

        this.start = start;
        this.end = end;
    }


    /// <summary>
    /// <para>Extracts the numeric bounds from this interval.</para>
    /// </summary>
    /// <param name="start">Coordinate found at the start of the bounds, inclusive.</param>
    /// <param name="end">Coordinate found at the end of the bounds, inclusive.</param>
    public void Deconstruct(out int start, out int end)
    {
        start = this.Start;
        end = this.End;
    }


    /// <inheritdoc/>
    public int CompareTo(Interval other)
    {
        int startComparison = this.Start.CompareTo(other.Start);

        // Ties on start fall back to end, so [2,3] sorts before [2,7].
        return (startComparison != 0)
            // This isn't strictly necessary so long as the caller doesn't create overlapping
            // intervals, and the interval's endpoint is only used as one secondary metric.
            ? startComparison
            : this.End.CompareTo(other.End);
    }

    /// <summary>
    /// <para>Compute the union of sorted intervals</para>
    /// </summary>
    /// <param name="intervals">The sorted set of <see cref="Interval"/> values to join.</param>
    /// <returns>The enumerable of union'd <see cref="Interval"/> values.</returns>
    /// <remarks>Intervals that overlap or touch the running interval are merged into it.</remarks>
    public static IEnumerable<Interval> Union(
        SkipList<Interval> intervals)
    {
        // An empty input yields nothing rather than a default interval.
        if (!intervals.Any())
        {
            yield break;
        }

        (int start, int end) = intervals.Keys.First();

        // The first key seeds the running interval. This relies on the keys being ordered by
        // start, which CompareTo provides.
        foreach (Interval next in intervals.Keys.Skip(1))
        {
            (int nextStart, int nextEnd) = next;

            // Because bounds are inclusive, an interval starting exactly at the running end (for
            // example [1,4] then [4,6]) is merged into [1,6]. Adjacent ones like [1,4] then [5,6]
            // stay separate.
            if (nextStart <= end)
            {
                // Max keeps the running end when the next interval lies entirely inside it, for
                // example [1,9] followed by [2,3].
                end = Math.Max(end, nextEnd);

                continue;
            }

            yield return new(start, end);

            start = nextStart;
            end = nextEnd;
        }

        // The last running interval is never emitted inside the loop, so it is flushed here.
        yield return new(start, end);
    }

    /// <summary>
    /// <para>Walk two sorted sets of intervals together, cutting them at their shared
    /// bounds</para>
    /// </summary>
    /// <param name="first">The first set of <see cref="Interval"/> values.</param>
    /// <param name="second">The second set of <see cref="Interval"/> values.</param>
    /// <returns>The enumerable of segments taken from <b><c>first</c></b> and
    /// <b><c>second</c></b>. When one set is empty, the other is returned unchanged.</returns>
    public static IEnumerable<Interval> Combine(
        ICollection<Interval> first,
        ICollection<Interval> second)
    {
        if (!first.Any())
        {
            foreach (Interval interval in second)
            {
                yield return interval;
            }

            yield break;
        }

        if (!second.Any())
        {
            foreach (Interval interval in first)
            {
                yield return interval;
            }

            yield break;
        }

        IEnumerator<Interval> firstEnumerator = first.GetEnumerator();

        // Both collections are known to be non-empty here, so this MoveNext always succeeds.
        firstEnumerator.MoveNext();

        (int firstStart, int firstEnd) = firstEnumerator.Current;

        IEnumerator<Interval> secondEnumerator = second.GetEnumerator();

        // Like the first enumerator above, this MoveNext always succeeds because the collection is
        // non-empty.
        secondEnumerator.MoveNext();

        (int secondStart, int secondEnd) = secondEnumerator.Current;

        do
        {
            (int lower, int upper) = firstStart < secondStart
                ? (firstStart, secondStart)
                : (secondStart, firstStart);

            // sharedEnd is where the first of the two current intervals stops, so no emitted
            // segment runs past either of them.
            int sharedEnd = Math.Min(firstEnd, secondEnd);
            // The cut stops at the later start or the shared end, whichever comes first. For
            // example, [2,10] and [5,8] give lower 2, upper 5, sharedEnd 8, so the cut is 5 and
            // [2,5] is emitted.
            int cut = Math.Min(upper, sharedEnd);

            // When lower equals cut, both intervals start at the same point or one is already used
            // up, and emitting would give a zero-length segment.
            if (lower < cut)
            {
                yield return new(lower, cut);

                // Only the starts that lie before the cut move forward. A start already past the
                // cut is left where it is.
                firstStart = Math.Max(firstStart, cut);
                secondStart = Math.Max(secondStart, cut);
            }
            else
            {
                // When both starts meet, the overlap up to the shared end is emitted. Each start
                // then moves up to the shared end, so at least one current interval becomes empty
                // and gets replaced below.
                if (lower < sharedEnd)
                {
                    yield return new(lower, sharedEnd);
                }

                firstStart = Math.Max(firstStart, sharedEnd);
                secondStart = Math.Max(secondStart, sharedEnd);
            }

            // An interval whose start has reached its end counts as consumed, so a single-point
            // input interval is consumed without being emitted as its own segment.
            if (firstStart == firstEnd)
            {
                if (firstEnumerator.MoveNext())
                {
                    (firstStart, firstEnd) = firstEnumerator.Current;
                }
                else
                {
                    // When the first list runs out, any unconsumed part of the current second
                    // interval is emitted, followed by the rest of the second list unchanged.
                    if (secondStart < secondEnd)
                    {
                        yield return new(secondStart, secondEnd);
                    }

                    while (secondEnumerator.MoveNext())
                    {
                        yield return secondEnumerator.Current;
                    }

                    break;
                }
            }

            // Both sides can be consumed in the same pass, so this check runs even after the first
            // side advanced.
            if (secondStart == secondEnd)
            {
                if (secondEnumerator.MoveNext())
                {
                    (secondStart, secondEnd) = secondEnumerator.Current;
                }
                else
                {
                    if (firstStart < firstEnd)
                    {
                        yield return new(firstStart, firstEnd);
                    }

                    while (firstEnumerator.MoveNext())
                    {
                        yield return firstEnumerator.Current;
                    }

                    break;
                }
            }
        }
        while (true);

        // These run only after the break. If the caller stops iterating early, they are skipped.
        firstEnumerator.Dispose();
        secondEnumerator.Dispose();
    }
}
