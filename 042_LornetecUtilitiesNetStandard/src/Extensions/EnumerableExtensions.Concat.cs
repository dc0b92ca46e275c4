namespace Lornetec.Utilities.NetStandard.Extensions;

public static partial class EnumerableExtensions
{
    /// <summary>The items of <paramref name="first"/> followed by those of <paramref name="second"/>.</summary>
    public static IEnumerable<T> Concat<T>(IEnumerable<T> first, IEnumerable<T> second)
    {
        return Enumerable.Concat(first, second);
    }
}
