namespace Lornetec.Utilities.NetStandard.DataStructures;

/// <summary>
/// Values kept ordered by their own comparison, with range queries by key (the values compare to
/// keys through IComparable&lt;TKey&gt;). Equal values are all kept, in insertion order.
/// </summary>
public class BalancedBinaryTree<T, TKey> where T : IComparable<T>, IComparable<TKey>
{
    private readonly List<T> _values;

    public BalancedBinaryTree(int initialCapacity)
    {
        _values = new List<T>(initialCapacity);
    }

    public int Count => _values.Count;

    public void Insert(T value)
    {
        int low = 0, high = _values.Count;
        while (low < high)
        {
            var middle = low + (high - low) / 2;
            if (_values[middle].CompareTo(value) <= 0) low = middle + 1;
            else high = middle;
        }
        _values.Insert(low, value);
    }

    /// <summary>The values v with low &lt;= v &lt;= high, in order.</summary>
    public IEnumerable<T> ValuesInRange(TKey low, TKey high)
    {
        int lower = 0, upper = _values.Count;
        while (lower < upper)
        {
            var middle = lower + (upper - lower) / 2;
            if (_values[middle].CompareTo(low) < 0) lower = middle + 1;
            else upper = middle;
        }
        for (var i = lower; i < _values.Count && _values[i].CompareTo(high) <= 0; i++)
        {
            yield return _values[i];
        }
    }

    /// <summary>All values in order.</summary>
    public IReadOnlyList<T> ToList() => _values.ToList();
}
