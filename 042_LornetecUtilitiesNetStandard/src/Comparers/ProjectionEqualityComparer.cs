namespace Lornetec.Utilities.NetStandard.Comparers;

/// <summary>
/// Factory for <see cref="ProjectionEqualityComparer{TSource, TKey}"/>.
/// </summary>
public static class ProjectionEqualityComparer
{
    /// <summary>An equality comparer that compares items by the key <paramref name="projection"/> picks out.</summary>
    public static ProjectionEqualityComparer<TSource, TKey> Create<TSource, TKey>(Func<TSource, TKey> projection) =>
        new(projection, EqualityComparer<TKey>.Default);
}

/// <summary>
/// Compares items by a key projected from each; two nulls are equal, a null and a non-null are not.
/// </summary>
public sealed class ProjectionEqualityComparer<TSource, TKey> : IEqualityComparer<TSource>
{
    private readonly Func<TSource, TKey> _projection;
    private readonly IEqualityComparer<TKey> _keyComparer;

    public ProjectionEqualityComparer(Func<TSource, TKey> projection, IEqualityComparer<TKey> keyComparer)
    {
        _projection = projection;
        _keyComparer = keyComparer;
    }

    public bool Equals(TSource? x, TSource? y)
    {
        if (x is null || y is null)
        {
            return x is null && y is null;
        }

        return _keyComparer.Equals(_projection(x), _projection(y));
    }

    public int GetHashCode(TSource obj) => obj is null ? 0 : _keyComparer.GetHashCode(_projection(obj)!);
}
