namespace Lornetec.Utilities.NetStandard.Extensions;

public static partial class EnumerableExtensions
{
    /// <summary>A list with room for <paramref name="capacity"/> items, filled from the sequence.</summary>
    public static List<T> ToList<T>(this IEnumerable<T> enumerable, int capacity)
    {
        var list = new List<T>(capacity);
        list.AddRange(enumerable);
        return list;
    }

    /// <summary>Splits the sequence in one pass: items matching the predicate first, the rest second; order is kept.</summary>
    public static (List<T> matching, List<T> nonMatching) Partition<T>(this IEnumerable<T> enumerable, Predicate<T> predicate)
    {
        var matching = new List<T>();
        var nonMatching = new List<T>();
        foreach (var item in enumerable)
        {
            (predicate(item) ? matching : nonMatching).Add(item);
        }
        return (matching, nonMatching);
    }

    /// <summary>Character n-grams as strings (see ToNGrams for the edge behaviour).</summary>
    public static IEnumerable<string> NGrams(this IEnumerable<char> characters, int n, bool yieldShorterNGramsAtEdges)
    {
        return characters.ToNGrams(n, yieldShorterNGramsAtEdges).Select(gram => new string(gram));
    }

    /// <summary>True when min &lt;= value &lt; max (the upper bound is excluded).</summary>
    public static bool IsBetween<T>(this T value, T min, T max) where T : IComparable<T>
    {
        return value.CompareTo(min) >= 0 && value.CompareTo(max) < 0;
    }
}

public static partial class EnumerableExtensions
{
    /// <summary>Splits a sequence of pairs into the list of first items and the list of second items.</summary>
    public static (List<T1> first, List<T2> second) Unzip<T1, T2>(this IEnumerable<(T1, T2)> pairs)
    {
        var first = new List<T1>();
        var second = new List<T2>();
        foreach (var (a, b) in pairs)
        {
            first.Add(a);
            second.Add(b);
        }
        return (first, second);
    }
}
