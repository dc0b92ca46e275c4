namespace Lornetec.Utilities.NetStandard.Extensions;

public static partial class EnumerableExtensions
{
    /// <summary>True when every item of <paramref name="source"/> is one of <paramref name="allowed"/>.</summary>
    public static bool AllIn<T>(this IEnumerable<T> source, IEnumerable<T> allowed)
    {
        var set = allowed as ISet<T> ?? new HashSet<T>(allowed);
        return source.All(set.Contains);
    }
}
