namespace Lornetec.Utilities.NetStandard.Algorithms;

public static class BinarySearchByComparisonExtensions
{
    /// <summary>
    /// The run of items for which compare gives 0, in a list where compare gives -1 for every item
    /// before that run and +1 for every item after it.
    /// </summary>
    public static IReadOnlyList<T> BinarySearchForRange<T>(this IReadOnlyList<T> list, Func<T, int> compare)
    {
        int low = 0, high = list.Count;
        while (low < high)
        {
            var middle = low + (high - low) / 2;
            if (compare(list[middle]) < 0) low = middle + 1;
            else high = middle;
        }
        var start = low;
        high = list.Count;
        while (low < high)
        {
            var middle = low + (high - low) / 2;
            if (compare(list[middle]) <= 0) low = middle + 1;
            else high = middle;
        }
        var result = new List<T>(low - start);
        for (var i = start; i < low; i++) result.Add(list[i]);
        return result;
    }
}
