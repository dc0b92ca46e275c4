using System;
using System.Collections.Generic;
using JetBrains.Annotations;

namespace Lornetec.ExportComparisonAsPdf;

public static class EnumerableUtilities
{
    /// <summary>
    /// Mirrors Python's range: the stop value is excluded and a step pointing away from stop yields
    /// nothing. RangePython(5, 0, -2) yields 5, 3, 1.
    /// </summary>
    public static IEnumerable<int> RangePython(int start, int stop, int step = 1)
    {
        if (step == 0) throw new ArgumentException("Parameter step cannot equal zero.");

        if (start < stop && step > 0)
            for (var i = start; i < stop; i += step)
                yield return i;
        else if (start > stop && step < 0)
            for (var i = start; i > stop; i += step)
                yield return i;
    }

    public static IEnumerable<int> RangePython(int stop)
    {
        return RangePython(0, stop);
    }

    /// <summary>
    /// Zips two enumerables, substituting the default value of <typeparamref name="T"/>
    /// for any left or right element that is missing.
    ///
    /// Keeps iterating until both sequences are exhausted, so it is safe for sequences of unequal length.
    /// </summary>
    public static IEnumerable<T?[]> ZipLongest<T>(this IEnumerable<T> left, IEnumerable<T> right)
    {
        var l = left.GetEnumerator();
        var r = right.GetEnumerator();
        var hasLeft = l.MoveNext();
        var hasRight = r.MoveNext();
        // The non-short-circuiting operator is harmless here; both flags are already computed.
        while (hasLeft | hasRight)
        {
            if (hasLeft && hasRight)
                yield return [l.Current, r.Current];
            else if (hasLeft)
                yield return [l.Current, default];
            else
                yield return [default, r.Current];

            // Calling MoveNext on an exhausted enumerator keeps returning false, so the shorter
            // side stays missing. The enumerators are never disposed.
            hasLeft = l.MoveNext();
            hasRight = r.MoveNext();
        }
    }
}
