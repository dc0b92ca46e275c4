namespace Lornetec.Utilities.NetStandard.Ranges;

public static class RangeExtensions
{
    public static int Length(this Range<int> range) => range.End - range.Start;

    /// <summary>
    /// Lays the items end to end from 0, each taking the given length, and tags each span with its
    /// item. For example, lengths 3 and 5 give [0,3) and [3,8).
    /// </summary>
    public static IEnumerable<Range<int, T>> ToRanges<T>(this IEnumerable<T> items, Func<T, int> length) =>
        items.ToRanges(length, item => item);

    /// <summary>
    /// Lays the items end to end from 0, each taking the given length, and tags each span with the
    /// selected value.
    /// </summary>
    public static IEnumerable<Range<int, TValue>> ToRanges<T, TValue>(
        this IEnumerable<T> items,
        Func<T, int> length,
        Func<T, TValue> value)
    {
        var cursor = 0;
        foreach (var item in items)
        {
            var itemLength = length(item);
            yield return new Range<int, TValue>(cursor, cursor + itemLength, value(item));
            cursor += itemLength;
        }
    }

    /// <summary>
    /// Overlays two ordered runs of non-overlapping spans and yields each non-empty overlap of a span
    /// of <paramref name="first"/> with a span of <paramref name="second"/>, in order, tagged with
    /// what <paramref name="selector"/> makes of (overlap, first span, second span). Positions that
    /// only one run covers yield nothing.
    /// </summary>
    public static IEnumerable<Range<T, TResult>> RangeZip<T, TValue, TResult>(
        this IEnumerable<Range<T, TValue>> first,
        IEnumerable<Range<T>> second,
        Func<Range<T>, Range<T, TValue>, Range<T>, TResult> selector)
        where T : IComparable<T> =>
        Overlay(first, second, selector);

    /// <summary>
    /// As the other overload, when the spans of <paramref name="second"/> carry values too.
    /// </summary>
    public static IEnumerable<Range<T, TResult>> RangeZip<T, TValue, TOtherValue, TResult>(
        this IEnumerable<Range<T, TValue>> first,
        IEnumerable<Range<T, TOtherValue>> second,
        Func<Range<T>, Range<T, TValue>, Range<T, TOtherValue>, TResult> selector)
        where T : IComparable<T> =>
        Overlay(first, second, selector);

    private static IEnumerable<Range<T, TResult>> Overlay<T, TFirst, TSecond, TResult>(
        IEnumerable<TFirst> first,
        IEnumerable<TSecond> second,
        Func<Range<T>, TFirst, TSecond, TResult> selector)
        where T : IComparable<T>
        where TFirst : Range<T>
        where TSecond : Range<T>
    {
        using var firstEnumerator = first.GetEnumerator();
        using var secondEnumerator = second.GetEnumerator();

        var hasFirst = firstEnumerator.MoveNext();
        var hasSecond = secondEnumerator.MoveNext();
        while (hasFirst && hasSecond)
        {
            var a = firstEnumerator.Current;
            var b = secondEnumerator.Current;

            var start = Max(a.Start, b.Start);
            var end = Min(a.End, b.End);
            if (start.CompareTo(end) < 0)
            {
                var overlap = new Range<T>(start, end);
                yield return new Range<T, TResult>(start, end, selector(overlap, a, b));
            }

            // The span that ends first can overlap nothing further on; the other may still reach
            // into the next span.
            if (a.End.CompareTo(b.End) <= 0)
            {
                hasFirst = firstEnumerator.MoveNext();
            }
            else
            {
                hasSecond = secondEnumerator.MoveNext();
            }
        }
    }

    /// <summary>
    /// Sorts the spans by start and joins the ones that overlap or touch into one span each.
    /// </summary>
    public static IEnumerable<Range<T>> MergeRanges<T>(this IEnumerable<Range<T>> ranges)
        where T : IComparable<T>
    {
        Range<T>? current = null;
        foreach (var range in ranges.OrderBy(r => r.Start))
        {
            if (current == null)
            {
                current = range;
            }
            else if (range.Start.CompareTo(current.End) <= 0)
            {
                current = new Range<T>(current.Start, Max(current.End, range.End));
            }
            else
            {
                yield return current;
                current = range;
            }
        }

        if (current != null)
        {
            yield return current;
        }
    }

    /// <summary>
    /// The value each span is tagged with, in order.
    /// </summary>
    public static IEnumerable<TValue> Values<T, TValue>(this IEnumerable<Range<T, TValue>> ranges) =>
        ranges.Select(range => range.Value);

    private static T Max<T>(T a, T b)
        where T : IComparable<T> =>
        a.CompareTo(b) >= 0 ? a : b;

    private static T Min<T>(T a, T b)
        where T : IComparable<T> =>
        a.CompareTo(b) <= 0 ? a : b;
}
