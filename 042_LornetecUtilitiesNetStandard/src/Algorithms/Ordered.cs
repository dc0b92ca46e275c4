namespace Lornetec.Utilities.NetStandard.Algorithms;

/// <summary>Operations on sequences already sorted by a key.</summary>
public static class Ordered
{
    /// <summary>
    /// Merges two arrays sorted by key into one sorted array. On equal keys the items of the first
    /// array come first.
    /// </summary>
    public static T[] Merge<T, TKey>(T[] first, T[] second, Func<T, TKey> key)
    {
        var comparer = Comparer<TKey>.Default;
        var result = new T[first.Length + second.Length];
        int i = 0, j = 0, k = 0;
        while (i < first.Length && j < second.Length)
        {
            result[k++] = comparer.Compare(key(second[j]), key(first[i])) < 0 ? second[j++] : first[i++];
        }
        while (i < first.Length) result[k++] = first[i++];
        while (j < second.Length) result[k++] = second[j++];
        return result;
    }
}
