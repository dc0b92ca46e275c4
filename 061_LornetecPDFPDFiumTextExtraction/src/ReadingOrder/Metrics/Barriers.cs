/*
 * Stores vertical barriers sorted by X and horizontal barriers sorted by Y, so range queries can
 * binary-search them. The public constructor sorts any input, while the private one takes arrays
 * already in order and only asserts it; every Combine overload builds its result through that
 * private path from Ordered.Merge. Combining many sets merges them in pairs, round by round.
 */
using Lornetec.Utilities.NetStandard.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Utilities.NetStandard.Algorithms;

namespace Lornetec.PDF.PDFiumTextExtraction.ReadingOrder.Metrics;

public class Barriers
{
    public readonly VerticalBarrier[] VerticalBarriers;
    public readonly HorizontalBarrier[] HorizontalBarriers;

    /// <summary>
    /// LINQ OrderBy is stable, so barriers with equal coordinates keep their input order.
    /// </summary>
    public Barriers(IEnumerable<VerticalBarrier> verticalBarriers, IEnumerable<HorizontalBarrier> horizontalBarriers)
    {
        VerticalBarriers = verticalBarriers.OrderBy(barrier => barrier.X).ToArray();
        HorizontalBarriers = horizontalBarriers.OrderBy(barrier => barrier.Y).ToArray();
    }

    /// <summary>
    /// Callers must pass arrays already ordered by X and Y; the assertions check each neighbouring
    /// pair.
    /// </summary>
    private Barriers(VerticalBarrier[] verticalBarriers, HorizontalBarrier[] horizontalBarriers)
    {
        VerticalBarriers = verticalBarriers;
        HorizontalBarriers = horizontalBarriers;
        Assert.That(VerticalBarriers.SelectWithPrevious((previous, next) => previous.X <= next.X).All(),
            "Vertical barriers must be sorted by X.");
        Assert.That(HorizontalBarriers.SelectWithPrevious((previous, next) => previous.Y <= next.Y).All(),
            "Horizontal barriers must be sorted by Y.");
    }

    /// <summary>
    /// Only Y matters when the probes are compared; XMin 0 and XMax 1 just satisfy the
    /// constructor's XMax &gt; XMin assertion. Example: Ys 1, 3, 5, 7 with start 2 and end 6 give
    /// indexes 1 and 2, a segment holding 3 and 5; start 4 and end 4.5 give an empty segment.
    /// </summary>
    public IEnumerable<HorizontalBarrier> GetHorizontalBarriers(double start, double end)
    {
        HorizontalBarrier startBarrier = new HorizontalBarrier(0, start, 0, 1, BarrierType.Obstacle);
        HorizontalBarrier endBarrier = new HorizontalBarrier(0, end, 0, 1, BarrierType.Obstacle);
        int startIndex = Array.BinarySearch(HorizontalBarriers, startBarrier);
        int endIndex = Array.BinarySearch(HorizontalBarriers, endBarrier);
        // A miss returns the complement of the insertion point, which is the first barrier above
        // start; for end, one less is the last barrier below end, while an exact hit on either
        // bound is kept inclusive.
        if(startIndex < 0)
            startIndex = ~startIndex;
        if (endIndex < 0)
            endIndex = ~endIndex - 1;
        return new ArraySegment<HorizontalBarrier>(HorizontalBarriers, startIndex, endIndex - startIndex + 1);
    }

    /// <summary>
    /// Same index steps as GetHorizontalBarriers, over the X-sorted vertical array.
    /// </summary>
    public IEnumerable<VerticalBarrier> GetVerticalBarriers(double start, double end)
    {
        VerticalBarrier startBarrier = new VerticalBarrier(0, start, 0, 1, BarrierType.Obstacle);
        VerticalBarrier endBarrier = new VerticalBarrier(0, end, 0, 1, BarrierType.Obstacle);
        int startIndex = Array.BinarySearch(VerticalBarriers, startBarrier);
        int endIndex = Array.BinarySearch(VerticalBarriers, endBarrier);
        if (startIndex < 0)
            startIndex = ~startIndex;
        if (endIndex < 0)
            endIndex = ~endIndex - 1;

        return new ArraySegment<VerticalBarrier>(VerticalBarriers, startIndex, endIndex - startIndex + 1);
    }

    public static Barriers Combine(Barriers barriers1, Barriers barriers2)
    {
        return new Barriers(
            verticalBarriers: Ordered.Merge(barriers1.VerticalBarriers, barriers2.VerticalBarriers, b => b.X),
            horizontalBarriers: Ordered.Merge(barriers1.HorizontalBarriers, barriers2.HorizontalBarriers, b => b.Y)
        );
    }

    public static Barriers Combine(Barriers barriers1, Barriers barriers2, Barriers barriers3)
    {
        return Combine(Combine(barriers1, barriers2), barriers3);
    }

    // We do pair-wise combinations, which is an O(n log n) operation (compared to n^2 when we combine them in a straightforward way).
    public static Barriers Combine(IEnumerable<Barriers> severalBarriers)
    {
        IReadOnlyList<Barriers> barriers = severalBarriers.AsReadOnlyList();
        if (barriers.Count == 0)
            return new Barriers(Array.Empty<VerticalBarrier>(), Array.Empty<HorizontalBarrier>());
        int verticalCount = 0;
        int horizontalCount = 0;
        // Totals are taken only in debug runs, to assert after merging that no barrier was lost or
        // duplicated.
        ExecutionFlags.RunDebug(() =>
        {
            verticalCount = barriers.Sum(b => b.VerticalBarriers.Length);
            horizontalCount = barriers.Sum(b => b.HorizontalBarriers.Length);
        });
        // Each round merges neighbours and carries an odd last set over unchanged; five sets
        // shrink 5, 3, 2, 1.
        while (barriers.Count > 1)
            barriers = Enumerable.Range(0, (barriers.Count + 1) / 2)
                .Select(i => 2 * i + 1 < barriers.Count ? Combine(barriers[2 * i], barriers[2 * i + 1]) : barriers[2 * i]).ToList();
        ExecutionFlags.RunDebug(() =>
        {
            Assert.That(barriers[0].VerticalBarriers.Length == verticalCount, "l[0].VerticalBarriers.Length == verticalCount");
            Assert.That(barriers[0].HorizontalBarriers.Length == horizontalCount, "l[0].HorizontalBarriers.Length == horizontalCount");
        });
        return barriers[0];
    }

    public static Barriers Combine(params Barriers[] severalBarriers)
    {
        return Combine(severalBarriers.AsEnumerable());
    }
}
