using System.Collections;

namespace Lornetec.Utilities.NetStandard.DataStructures;

/// <summary>
/// A node of a <see cref="DictList{TKey,TValue}"/>: its value and its neighbours in insertion order.
/// </summary>
public interface IDictListNode<out TValue>
{
    TValue Value { get; }
    IDictListNode<TValue>? Next { get; }
    IDictListNode<TValue>? Previous { get; }
}

/// <summary>
/// A doubly linked list whose nodes can also be found by key. Enumeration yields the values in the
/// order they were added.
/// </summary>
public class DictList<TKey, TValue> : IEnumerable<TValue>
    where TKey : notnull
{
    private sealed class Node : IDictListNode<TValue>
    {
        public Node(TValue value) => Value = value;

        public TValue Value { get; }
        public Node? NextNode { get; set; }
        public Node? PreviousNode { get; set; }
        public IDictListNode<TValue>? Next => NextNode;
        public IDictListNode<TValue>? Previous => PreviousNode;
    }

    private readonly Dictionary<TKey, Node> _nodes = new();
    private Node? _last;

    /// <summary>The first node added, or null when empty.</summary>
    public IDictListNode<TValue>? Root { get; private set; }

    public int Count => _nodes.Count;

    /// <summary>Throws KeyNotFoundException for an unknown key.</summary>
    public IDictListNode<TValue> this[TKey key] => _nodes[key];

    public bool ContainsKey(TKey key) => _nodes.ContainsKey(key);

    /// <summary>
    /// Appends after the last node. A key that is already present throws ArgumentException and the
    /// list is left unchanged.
    /// </summary>
    public void AddToEnd(TKey key, TValue value)
    {
        var node = new Node(value);
        _nodes.Add(key, node);
        if (_last is null)
        {
            Root = node;
        }
        else
        {
            _last.NextNode = node;
            node.PreviousNode = _last;
        }

        _last = node;
    }

    public IEnumerator<TValue> GetEnumerator()
    {
        for (var node = Root; node is not null; node = node.Next)
        {
            yield return node.Value;
        }
    }

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}
