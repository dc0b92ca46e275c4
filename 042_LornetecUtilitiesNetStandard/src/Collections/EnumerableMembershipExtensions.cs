namespace Lornetec.Utilities.NetStandard.Collections;

public static class EnumerableMembershipExtensions
{
    /// <summary>
    /// True when at least one item of the sequence is also in candidates (default equality).
    /// </summary>
    public static bool AnyIn<T>(this IEnumerable<T> enumerable, IEnumerable<T> candidates)
    {
        var set = candidates as ISet<T> ?? new HashSet<T>(candidates);
        return enumerable.Any(set.Contains);
    }
}
