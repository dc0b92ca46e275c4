using JetBrains.Annotations;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Lornetec.Utilities.NetStandard.Diagnostics;

namespace Lornetec.Collections
{
    /// <summary>
    /// An implementation of skip lists.
    /// </summary>
    /// <remarks>
    /// Briefly, a skip list is a data-structure that supports logarithmic search and insert times,
    /// much in the way a balanced binary search tree does, that is described by a series of sorted
    /// doubly linked lists. Here are some pictures describing search, insert, and delete (from
    /// Wikipedia) :
    ///
    /// 1. Search in action.
    /// https://en.wikipedia.org/wiki/File:Skip_list_search.svg
    /// 2. Insert in action.
    /// https://en.wikipedia.org/wiki/File:Skip_list_add_element-en.svg
    /// 3. Delete in action.
    /// https://en.wikipedia.org/wiki/File:Skip_list_delete_element-en.svg
    /// 4. (NB: this generls bottom left) https://en.wikipedia.org/wiki/File:Skip_list.svg
    ///
    /// The search, insert, and delete times in this implementation are at worst -
    /// (maxHeight/log(2)) * log(base *size*)
    /// </remarks>
    public partial class SkipList<TKey, TValue>
        : IEnumerable<ISkipListNode<TKey, TValue>>
        where TKey : IComparable<TKey>
    {
        /// <summary>
        /// The head has this many levels, so every node level and every previousNodes array must
        /// fit in 31 slots.
        /// </summary>
        const int LevelCeiling = 31;
        /// <summary>
        /// Keeps the low 30 bits, so at most 30 one bits can add levels, which caps a node at level
        /// 31.
        /// </summary>
        const uint TruncationFactor = 1073741823;

        protected readonly SkipListNode _head;
        readonly Random probabilitySource = new();
        protected int _levelHint;

        /// <summary>
        /// Gets the head node of the skip list.
        /// </summary>
        public ISkipListNode<TKey, TValue> Head()
        {
            return _head;
        }

        /// <summary>
        /// Samples from the geometric distribution to compute a suitable level (number of
        /// successively linked lists) for the next node to be inserted into the skip list.
        /// </summary>
        int GetNewNodeLevel()
        {
            var randomNumber = (uint) probabilitySource.Next(int.MinValue, int.MaxValue);
            var level = 1;

            randomNumber = (randomNumber >> 4) & TruncationFactor;

            // Each trailing one bit adds a level, so level n has probability 1/2^n; bits ending in
            // 0111 give level 4.
            while ((randomNumber & 1) == 1)
            {
                ++level;
                randomNumber >>= 1;
            }

            return level;
        }

        /// <summary>
        /// Inserts the given key-value pair into the skip list, returning the node associated with
        /// it. If the Pair already exists in the skip list, simply updates its Value.
        /// </summary>
        /// <remarks>
        /// Performance: performs a search of the skip t, inserting a node at the appropriate
        /// position.
        /// </remarks>
        public ISkipListNode<TKey, TValue> Insert(TKey key, TValue value)
        {
            // To insert a new element into the skip list, we need to search through its multiple
            // sub-lists, The node to be inserted will be present in some level of the skip list. So
            // search the skip list  starting from the top-most level, continue until the required
            // position to insert is determined. Keep track of the nodes that are pointing to the
            // position where the newNode is to be inserted, each of these nodes will have its
            // "next" pointers pointing to the newNode at respective level.

            var current = _head;
            // The hint is the highest level index searched, and levels above it are treated as
            // empty.
            var newLevelHint = _levelHint;
            var previousNodes = new SkipListNode[LevelCeiling];

            for (var level = newLevelHint; level >= 0; level--)
            {
                var next = current.Nexts[level];

                // On each level, this stops at the last node whose key is below key. previousNodes
                // records it so the new node can be spliced in after it.
                while (next is not null && next.Key.CompareTo(key) < 0)
                {
                    current = next;
                    next = current.Nexts[level];
                }

                previousNodes[level] = current;
            }

            // If there was an exact match with an existing node, we don't want to insert, just
            // change the value at that node.
            if (current is not null && current.Nexts[0] is not null)
            {

                // Insert keeps keys unique: an equal key replaces the value and returns the
                // existing node, whose level is unchanged.
                if (current.Nexts[0].Key.Equals(key))
                {
                    current.Nexts[0].SetValue(value);
                    return current.Nexts[0];
                }
            }

            var newLevel = GetNewNodeLevel();
            var newNode = new SkipListNode(key, value, newLevel);

            // When the new node we want to insert is greater in level than the old head, we have to
            // adjust the prevNodes pointers above the old level to the head.
            for (var level = newLevelHint + 1; level < newNode.Level; level++)
            {
                // On levels above the searched range, only the head comes before the new node.
                previousNodes[level] = _head;
            }

            var i = 0;
            var nodeLevel = newNode.Level;
            while (i < nodeLevel)
            {
                if (i != 0)
                {
                    // Level 0 reuses current, which is already the level-0 predecessor found by
                    // the search.
                    current = previousNodes[i];
                }

                if (current != null && i < current.Level)
                {
                    // The successor must be copied before relinking; swapping these two lines
                    // would cut off the rest of that level.
                    newNode.Nexts[i] = current.Nexts[i];
                    current.Nexts[i] = newNode;
                }
                i++;
            }

            // The head is never exposed as Prev, so a node inserted first keeps a null Prev.
            if (previousNodes[0] != _head)
            {
                newNode.SetPrev(previousNodes[0]);
            }

            if (newNode.Nexts[0] is not null)
            {
                newNode.Nexts[0].SetPrev(newNode);
            }

            newLevelHint = _levelHint;
            // Raises the hint past every head level that now holds a node, leaving it at the first
            // empty one.
            if (_levelHint < LevelCeiling && _head is not null && _head.Nexts[newLevelHint] is not null)
            {
                while (_levelHint < LevelCeiling && _head is not null && _head.Nexts[_levelHint] is not null)
                {
                    _levelHint++;
                }
            }

            return newNode;
        }

        /// <summary>
        /// Deletes the node associated with the given key, if one exists.
        /// </summary>
        /// <returns>Whether or not a node was found and deleted</returns>
        public bool Delete(TKey key)
        {
            return Delete(key, out _);
        }

        /// <summary>
        /// Deletes the node associated with the given key, if one exists.
        /// </summary>
        /// <returns>Whether or not a node was found and deleted</returns>
        public bool Delete(TKey key, out TValue value)
        {
            var previousNodes = new SkipListNode[LevelCeiling];

            var current = _head;
            var levelHint = _levelHint;
            for (var i = levelHint; i >= 0; i--)
            {
                var next = current.Nexts[i];

                while (next is not null && next.Key.CompareTo(key) < 0)
                {
                    current = next;
                    next = current.Nexts[i];
                }

                previousNodes[i] = current;
            }

            var candidatePosition = current;
            if (candidatePosition is null)
            {
                value = default!;
                return false;
            }

            while (true)
            {
                // Walks level 0 from the predecessor. A larger key or the end means key is absent,
                // and the list is left unchanged.
                candidatePosition = candidatePosition.Nexts[0];
                if (candidatePosition is null || candidatePosition.Key.CompareTo(key) > 0)
                {
                    value = default!;
                    return false;
                }

                // Stops on the last node of a run of equal keys.
                if (candidatePosition.Key.Equals(key))
                {
                    if (candidatePosition.Nexts[0] is null)
                    {
                        break;
                    }

                    if (candidatePosition.Key.CompareTo(candidatePosition.Nexts[0].Key) < 0)
                    {
                        break;
                    }
                }
            }

            Assert.That(candidatePosition.Key.Equals(key), "y.Key.Equals(key)");

            // Levels above the hint would only have the head as predecessor.
            for (var i = levelHint + 1; i < candidatePosition.Level; ++i)
            {
                previousNodes[i] = _head;
            }

            // If we're actually removing the node, we also want to remove it from the linked list at
            // the lowest depth.
            if (candidatePosition.Nexts[0] is not null)
            {
                // The successor's Prev is fixed before unlinking, again using null in place of the
                // head.
                candidatePosition.Nexts[0].SetPrev(ReferenceEquals(previousNodes[0], _head)
                    ? null
                    : previousNodes[0]);
            }

            // Working top-down, each predecessor is linked past the removed node.
            for (var i = candidatePosition.Level - 1; i >= 0; i--)
            {
                current = previousNodes[i];
                Assert.That(ReferenceEquals(current.Nexts[i], candidatePosition), "x.Nexts[i] == y");
                current.Nexts[i] = candidatePosition.Nexts[i];
                // A caller still holding the removed node will find its links leading back to its
                // predecessor.
                candidatePosition.Nexts[i] = current;
            }

            value = candidatePosition.Value;

            levelHint = _levelHint;
            if (levelHint > 0 && _head is not null && _head.Nexts[levelHint] is null)
            {
                // Lowers the hint to the highest occupied head level, but never below 1.
                while (_levelHint > 1 && _head.Nexts[_levelHint] is null)
                {
                    _levelHint--;
                }
            }

            return true;
        }

        /// <summary>
        /// Finds the node associated with the largest key that is no greater than key, if you're
        /// looking, or else the node associated with the smallest key that is still greater than the
        /// request.
        /// </summary>
        public ISkipListNode<TKey, TValue> Search(TKey key, bool lessThanEq)
        {
            // There are two ways this search can work: we can look for the element that is either
            // the largest element less than or equal to the key given, or we can look for the
            // smallest element greater than the key provided. The asymmetry of this API makes it
            // difficult to use in other contexts (it's not easy to find a binary-search analog with
            // these semantics), but it's necessary for how SkipLists are being used for text
            // comparison.
            return InternalSearch(key, lessThanEq);
        }

        /// <summary>
        /// Walks down from the top level to the last node whose key is no greater than key; that node
        /// is the answer when lessThanEq is set, otherwise its level-0 successor is.
        /// </summary>
        /// <exception cref="KeyNotFoundException">No node lies in the requested direction.</exception>
        protected ISkipListNode<TKey, TValue> InternalSearch(TKey key, bool lessThanEq)
        {
            var current = _head;
            for (var i = _levelHint; i >= 0; i--)
            {
                var next = current.Nexts[i];

                while (next is not null && next.Key.CompareTo(key) <= 0)
                {
                    current = next;
                    next = current.Nexts[i];
                }
            }

            if (lessThanEq)
            {
                if (ReferenceEquals(current, _head))
                {
                    throw new KeyNotFoundException($"No key <= {key}");
                }

                return current;
            }

            return current.Nexts[0] ?? throw new KeyNotFoundException($"No key > {key}");
        }

        /// <summary>
        /// Searches in the greater-than direction described above.
        /// </summary>
        public ISkipListNode<TKey, TValue> Search(TKey key)
        {
            return Search(key, lessThanEq: false);
        }

        /// <summary>
        /// Only the head's level-0 link is checked; the head itself holds no entry.
        /// </summary>
        public bool IsEmpty()
        {
            return _head.Nexts[0] is null;
        }

        public IEnumerator<ISkipListNode<TKey, TValue>> GetEnumerator()
        {
            // Yields nodes in ascending key order along level 0, skipping the head.
            var current = _head.Nexts[0];
            while (current is not null)
            {
                yield return current;
                current = current.Nexts[0];
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public ICollection<TKey> Keys
        {
            get
            {
                // Builds a new list on each access, so later inserts or deletes do not show in it.
                var n = new List<TKey>();
                var x = _head.Nexts[0];
                while (x is not null)
                {
                    n.Add(x.Key);
                    x = x.Nexts[0];
                }

                return n;
            }
        }

        public ICollection<TValue> Values
        {
            get
            {
                // Same snapshot behaviour as Keys.
                var n = new List<TValue>();
                var x = _head.Nexts[0];
                while (x is not null)
                {
                    n.Add(x.Value);
                    x = x.Nexts[0];
                }

                return n;
            }
        }

        public SkipList()
        {
            _head = new SkipListNode();
        }

        protected class SkipListNode
            :ISkipListNode<TKey, TValue>
        {
            public readonly int Level;
            public readonly SkipListNode[] Nexts;

            /// <summary>
            /// Insert passes a level from GetNewNodeLevel, which is between 1 and 31.
            /// </summary>
            public SkipListNode(TKey key, TValue value, int level)
            {
                Level = level;
                Key = key;
                Value = value;
                Nexts = new SkipListNode[level];
            }

            /// <summary>
            /// Head node with all LevelCeiling levels and a default key and value; it is never
            /// yielded.
            /// </summary>
            public SkipListNode()
            {
                Level = LevelCeiling;
                Nexts = new SkipListNode[LevelCeiling];
                Key = default(TKey)!;
                Value = default(TValue)!;
            }

            public TKey Key { get; private set; }
            public TValue Value { get; private set; }

            public ISkipListNode<TKey, TValue> Next
            {
                get
                {
                    // Only a node built with level 0 has no slot, and it throws here.
                    if (Nexts.Length > 0)
                    {
                        return Nexts[0];
                    }
                    throw new ArgumentOutOfRangeException();
                }
            }

            public ISkipListNode<TKey, TValue> Prev { get; private set; } = null!;

            public void SetPrev(SkipListNode prev)
            {
                Prev = prev;
            }

            public void SetValue(TValue value)
            {
                Value = value;
            }

            public override string ToString()
            {
                // A null key or value prints as empty.
                return "(" + Key?.ToString() + ", " + Value?.ToString() + ")";
            }
        }
    }
}
