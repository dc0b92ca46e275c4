using System.Collections;

namespace Lornetec.Utilities.NetStandard.Collections;

/// <summary>
/// An ordered set kept as a skip list: keys are unique, enumerated in ascending order of the
/// comparer, and insert, delete and lookup take expected logarithmic time.
/// </summary>
public class SkipList<TKey> : IEnumerable<TKey>
{
    private const int MaximumLevel = 32;

    private sealed class Node
    {
        public readonly TKey Key;
        public readonly Node[] Next;

        public Node(TKey key, int level)
        {
            Key = key;
            Next = new Node[level];
        }
    }

    private readonly IComparer<TKey> _comparer;
    private readonly Node _head = new Node(default!, MaximumLevel);
    private readonly Random _random;
    private int _level = 1;

    public SkipList(IComparer<TKey> comparer = null, int seed = 0)
    {
        _comparer = comparer ?? Comparer<TKey>.Default;
        _random = new Random(seed);
    }

    public int Count { get; private set; }

    /// <summary>The keys in ascending order.</summary>
    public IEnumerable<TKey> Keys
    {
        get
        {
            for (var node = _head.Next[0]; node != null; node = node.Next[0])
            {
                yield return node.Key;
            }
        }
    }

    /// <summary>
    /// Adds the key; returns false and leaves the list unchanged when an equal key is present.
    /// </summary>
    public bool Insert(TKey key)
    {
        var update = FindPredecessors(key);
        var candidate = update[0].Next[0];
        if (candidate != null && _comparer.Compare(candidate.Key, key) == 0)
        {
            return false;
        }

        var level = RandomLevel();
        if (level > _level)
        {
            for (var i = _level; i < level; i++)
            {
                update[i] = _head;
            }
            _level = level;
        }

        var node = new Node(key, level);
        for (var i = 0; i < level; i++)
        {
            node.Next[i] = update[i].Next[i];
            update[i].Next[i] = node;
        }
        Count++;
        return true;
    }

    /// <summary>Removes the key; returns false when no equal key is present.</summary>
    public bool Delete(TKey key)
    {
        var update = FindPredecessors(key);
        var node = update[0].Next[0];
        if (node == null || _comparer.Compare(node.Key, key) != 0)
        {
            return false;
        }

        for (var i = 0; i < _level && update[i].Next[i] == node; i++)
        {
            update[i].Next[i] = node.Next[i];
        }
        while (_level > 1 && _head.Next[_level - 1] == null)
        {
            _level--;
        }
        Count--;
        return true;
    }

    public bool Contains(TKey key)
    {
        var node = FindPredecessors(key)[0].Next[0];
        return node != null && _comparer.Compare(node.Key, key) == 0;
    }

    public IEnumerator<TKey> GetEnumerator() => Keys.GetEnumerator();

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

    /// <summary>For each level, the last node whose key is smaller than the given key.</summary>
    private Node[] FindPredecessors(TKey key)
    {
        var update = new Node[MaximumLevel];
        var node = _head;
        for (var i = _level - 1; i >= 0; i--)
        {
            while (node.Next[i] != null && _comparer.Compare(node.Next[i].Key, key) < 0)
            {
                node = node.Next[i];
            }
            update[i] = node;
        }
        return update;
    }

    /// <summary>Each further level is taken with probability one half.</summary>
    private int RandomLevel()
    {
        var level = 1;
        while (level < MaximumLevel && _random.Next(2) == 0)
        {
            level++;
        }
        return level;
    }
}
