using System.Collections;

namespace Lornetec.Utilities.NetStandard.Extensions;

public static partial class EnumerableExtensions
{
    /// <summary>
    /// Groups runs of neighbouring items whose keys the given test calls equal; each item's key is
    /// compared with the key of the item before it. Empty input yields nothing.
    /// </summary>
    public static IEnumerable<IGrouping<TKey, T>> GroupAdjacent<T, TKey>(this IEnumerable<T> enumerable,
        Func<T, TKey> keySelector, Func<TKey, TKey, bool> keysEqual)
    {
        using var enumerator = enumerable.GetEnumerator();
        if (!enumerator.MoveNext())
        {
            yield break;
        }

        var key = keySelector(enumerator.Current);
        var previous = key;
        var chunk = new List<T> { enumerator.Current };
        while (enumerator.MoveNext())
        {
            var current = keySelector(enumerator.Current);
            if (!keysEqual(previous, current))
            {
                yield return new Grouping<TKey, T>(key, chunk);
                chunk = new List<T>();
                key = current;
            }

            chunk.Add(enumerator.Current);
            previous = current;
        }

        yield return new Grouping<TKey, T>(key, chunk);
    }

    /// <summary>
    /// A fixed group: a key and the items handed in, in their order.
    /// </summary>
    private sealed class Grouping<TKey, TElement> : IExtendedGrouping<TKey, TElement>
    {
        private readonly IReadOnlyList<TElement> _elements;

        public Grouping(TKey key, IReadOnlyList<TElement> elements)
        {
            Key = key;
            _elements = elements;
        }

        public TKey Key { get; }
        public int Index { get; init; }
        public bool HasPrevious { get; init; }

        public IEnumerator<TElement> GetEnumerator() => _elements.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>
    /// Gives an existing sequence a different key.
    /// </summary>
    private sealed class GroupingWrapper<TKey, TElement> : IGrouping<TKey, TElement>
    {
        private readonly IEnumerable<TElement> _elements;

        public GroupingWrapper(TKey key, IEnumerable<TElement> elements)
        {
            Key = key;
            _elements = elements;
        }

        public TKey Key { get; }

        public IEnumerator<TElement> GetEnumerator() => _elements.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>
    /// A live read-only view of a collection: changes to the collection show through.
    /// </summary>
    private sealed class ReadOnlyCollectionAdapter<T> : IReadOnlyCollection<T>
    {
        private readonly ICollection<T> _collection;

        public ReadOnlyCollectionAdapter(ICollection<T> collection) => _collection = collection;

        public int Count => _collection.Count;

        public IEnumerator<T> GetEnumerator() => _collection.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
