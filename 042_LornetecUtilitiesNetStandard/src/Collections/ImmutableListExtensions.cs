namespace Lornetec.Utilities.NetStandard.Collections;

public static class ImmutableListExtensions
{
    /// <summary>
    /// An existing ImmutableList is returned as it is; anything else is copied.
    /// </summary>
    public static ImmutableList<T> AsImmutableList<T>(this IEnumerable<T> enumerable) =>
        enumerable as ImmutableList<T> ?? new ImmutableList<T>(enumerable);

    public static ImmutableValueList<T> AsImmutableValueList<T>(this IEnumerable<T> enumerable) =>
        enumerable as ImmutableValueList<T> ?? new ImmutableValueList<T>(enumerable);
}
