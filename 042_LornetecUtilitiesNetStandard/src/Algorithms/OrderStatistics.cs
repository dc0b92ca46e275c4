using System.Numerics;

namespace Lornetec.Utilities.NetStandard.Algorithms;

/// <summary>
/// Medians and other order-based summaries of numeric samples. Every method sorts a copy, so the
/// input is left unchanged.
/// </summary>
public static class OrderStatistics
{
    /// <summary>
    /// The middle value, or the mean of the two middle values for an even count. Throws
    /// InvalidOperationException on an empty sample.
    /// </summary>
    public static T Median<T>(this IEnumerable<T> values) where T : INumber<T>
    {
        var sorted = values.Order().ToList();
        if (sorted.Count == 0)
        {
            throw new InvalidOperationException("Median of an empty sample");
        }

        var middle = sorted.Count / 2;
        return sorted.Count % 2 == 1
            ? sorted[middle]
            : (sorted[middle - 1] + sorted[middle]) / (T.One + T.One);
    }

    /// <summary>
    /// The sorted values without the lowest and highest quarter; at least minimumCount values (or
    /// all of them, if fewer) are kept. 8 values give the middle 4.
    /// </summary>
    public static IReadOnlyList<T> MiddleHalf<T>(this IEnumerable<T> values, int minimumCount) where T : INumber<T>
    {
        var sorted = values.Order().ToList();
        var drop = sorted.Count / 4;
        // Dropping fewer keeps the requested minimum, still symmetrically.
        drop = Math.Max(0, Math.Min(drop, (sorted.Count - minimumCount) / 2));
        return sorted.GetRange(drop, sorted.Count - 2 * drop);
    }

    /// <summary>
    /// The values in the top eighth (at least one value for a non-empty sample), highest first.
    /// </summary>
    public static IEnumerable<T> UpperOctile<T>(IEnumerable<T> values) where T : INumber<T>
    {
        var sorted = values.OrderDescending().ToList();
        var count = sorted.Count == 0 ? 0 : Math.Max(1, sorted.Count / 8);
        return sorted.Take(count);
    }

    /// <summary>
    /// The k largest values, highest first (all of them when there are fewer than k).
    /// </summary>
    public static IEnumerable<T> TopK<T>(IEnumerable<T> values, int k) where T : INumber<T> =>
        values.OrderDescending().Take(k).ToList();
}
