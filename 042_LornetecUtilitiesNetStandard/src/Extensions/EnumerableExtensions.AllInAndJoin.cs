namespace Lornetec.Utilities.NetStandard.Extensions;

public static partial class EnumerableExtensions
{
    /// <summary>True when every item of <paramref name="source"/> is one of <paramref name="allowed"/>.</summary>
    public static bool AllIn<T>(this IEnumerable<T> source, IEnumerable<T> allowed)
    {
        var set = allowed as ISet<T> ?? new HashSet<T>(allowed);
        return source.All(set.Contains);
    }

    /// <summary>
    /// Concatenates the sequences with <paramref name="separator"/> between each two of them (not
    /// before the first or after the last). The same separator instance is yielded each time.
    /// </summary>
    public static IEnumerable<T> Join<T>(this IEnumerable<IEnumerable<T>> sequences, T separator)
    {
        var first = true;
        foreach (var sequence in sequences)
        {
            if (!first)
            {
                yield return separator;
            }

            first = false;
            foreach (var item in sequence)
            {
                yield return item;
            }
        }
    }
}
