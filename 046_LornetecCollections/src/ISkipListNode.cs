/*
 * Read-only view of a skip-list node: its key, its value and its neighbours on the bottom level.
 */
using JetBrains.Annotations;

namespace Lornetec.Collections
{
    [PublicAPI]
    public interface ISkipListNode<out TKey, out TValue>
    {
        TKey Key { get; }

        TValue Value { get; }

        ISkipListNode<TKey, TValue> Next { get; }

        ISkipListNode<TKey, TValue> Prev { get; }
    }
}
