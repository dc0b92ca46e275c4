namespace Lornetec.Utilities.NetStandard.Algorithms;

/// <summary>
/// Binary searches over lists already sorted ascending by the searched key.
/// </summary>
public static class BinarySearchExtensions
{
    /// <summary>Index of the first item whose key is not below value (list.Count when none).</summary>
    private static int LowerBound<T, TKey>(IReadOnlyList<T> list, TKey value, Func<T, TKey> key)
    {
        var comparer = Comparer<TKey>.Default;
        int low = 0, high = list.Count;
        while (low < high)
        {
            var mid = low + (high - low) / 2;
            if (comparer.Compare(key(list[mid]), value) < 0) low = mid + 1;
            else high = mid;
        }

        return low;
    }

    /// <summary>Index of the first item whose key is above value (list.Count when none).</summary>
    private static int UpperBound<T, TKey>(IReadOnlyList<T> list, TKey value, Func<T, TKey> key)
    {
        var comparer = Comparer<TKey>.Default;
        int low = 0, high = list.Count;
        while (low < high)
        {
            var mid = low + (high - low) / 2;
            if (comparer.Compare(key(list[mid]), value) <= 0) low = mid + 1;
            else high = mid;
        }

        return low;
    }

    /// <summary>
    /// The items whose key lies in [start, end), in list order.
    /// </summary>
    public static IReadOnlyList<T> BinarySearchForRange<T, TKey>(this IReadOnlyList<T> list, Func<T, TKey> key,
        TKey start, TKey end)
    {
        var from = LowerBound(list, start, key);
        var to = LowerBound(list, end, key);
        var result = new List<T>(Math.Max(0, to - from));
        for (var i = from; i < to; i++)
        {
            result.Add(list[i]);
        }

        return result;
    }

    public static IReadOnlyList<T> BinarySearchForRange<T>(this IReadOnlyList<T> list, T start, T end) =>
        list.BinarySearchForRange(item => item, start, end);

    public static IReadOnlyList<T> BinarySearchForRange<T>(this List<T> list, T start, T end) =>
        list.BinarySearchForRange(item => item, start, end);

    /// <summary>
    /// Index of the last item whose key is not above value (the greatest lower bound), or null
    /// when every key is above it.
    /// </summary>
    public static int? BinarySearchForInfimum<T, TKey>(this IReadOnlyList<T> list, TKey value, Func<T, TKey> key)
    {
        var index = UpperBound(list, value, key) - 1;
        return index >= 0 ? index : null;
    }

    public static int? BinarySearchForInfimum<T>(this IReadOnlyList<T> list, T value) =>
        list.BinarySearchForInfimum(value, item => item);

    public static int? BinarySearchForInfimum<T>(this List<T> list, T value) =>
        ((IReadOnlyList<T>)list).BinarySearchForInfimum(value, item => item);

    public static int? BinarySearchForInfimum<T, TKey>(this List<T> list, TKey value, Func<T, TKey> key) =>
        ((IReadOnlyList<T>)list).BinarySearchForInfimum(value, key);

    /// <summary>
    /// Index of the first item whose key is not below value (the least upper bound), or null when
    /// every key is below it.
    /// </summary>
    public static int? BinarySearchForSupremum<T, TKey>(this IReadOnlyList<T> list, TKey value, Func<T, TKey> key)
    {
        var index = LowerBound(list, value, key);
        return index < list.Count ? index : null;
    }

    public static int? BinarySearchForSupremum<T>(this IReadOnlyList<T> list, T value) =>
        list.BinarySearchForSupremum(value, item => item);

    public static int? BinarySearchForSupremum<T>(this List<T> list, T value) =>
        list.BinarySearchForSupremum(value, item => item);
}
