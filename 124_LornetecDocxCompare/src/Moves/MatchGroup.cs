using System;
using System.Collections.Generic;
using System.Linq;
using Lornetec.Collections;
using Lornetec.Utilities.NetStandard.Diagnostics;

namespace Lornetec.Docx.Compare.Moves
{
    /// <summary>
    /// A group of matches to be considered for converting into moves.
    /// </summary>
    /// <remarks>
    /// There is an invariant that nodes are contiguous (separated only by changes).
    /// </remarks>
    internal class MatchGroup
    {
        /// <summary>
        /// The nodes in this group (at least one).
        /// </summary>
        private List<ISkipListNode<Key, Operation>> Nodes { get; }

        /// <summary>
        /// The total length of characters from nodes in this group.
        /// </summary>
        public int Length { get; private set; }

        /// <summary>
        /// Retrieve the first (by <see cref="Key"/>) node in this group.
        /// </summary>
        public ISkipListNode<Key, Operation> First() => Nodes.First();

        /// <summary>
        /// Retrieve the last (by <see cref="Key"/>) node in this group.
        /// </summary>
        public ISkipListNode<Key, Operation> Last() => Nodes.Last();

        /// <summary>
        /// Create a group with one node.
        /// </summary>
        public MatchGroup(ISkipListNode<Key, Operation> node)
        {
            Nodes = new() { node };
            Length = GetNodeLength(node);
        }

        /// <summary>
        /// Merge other into this group.
        /// </summary>
        public void Merge(MatchGroup other)
        {
            // Length stays the sum of the merged node lengths. Callers keep nodes contiguous by
            // merging only later groups into earlier ones.
            Nodes.AddRange(other.Nodes);
            Length += other.Length;
        }

        private static int GetNodeLength(ISkipListNode<Key, Operation> node)
        {
            // Only Equal nodes may form a group. Any other operation throws InvalidCastException
            // here.
            var eq = (Equal)node.Value;
            return eq.Eq.Length;
        }

        /// <summary>
        /// Calculate our distance from given other group (order independent).
        /// </summary>
        /// <returns>
        /// The number of characters we have to skip either in the left or the right set (or both)
        /// to get from start of one group to another.
        /// </returns>
        /// <remarks>
        /// This is conservative in that the distance does not take into account inserted and deleted characters.
        /// Also, groups cannot overlap, so at least one of the coordinates (left or right)
        /// is simply higher in one group compared to the second group.
        /// </remarks>
        public int DistanceTo(MatchGroup other)
        {
            // Groups never overlap, so comparing keys decides which group comes first. The
            // distance is then always measured from the earlier group's end to the later group's
            // start.
            return Last().Key < other.First().Key
                ? DistanceToCore(other)
                : other.DistanceToCore(this);
        }

        /// <summary>
        /// Calculate distance of this group to a given later group.
        /// </summary>
        private int DistanceToCore(MatchGroup later)
        {
            var (xStartLeft, xStartRight) = later.First().Key;
            // The end is the last node's key advanced by its own span. Measuring from the start
            // would count the group's own text as distance.
            var (xEndLeft, xEndRight) = Last().Key + Last().Value;

            Assert.That(xEndLeft <= xStartLeft, "xEndLeft <= yStartLeft");
            Assert.That(xEndRight <= xStartRight, "xEndRight <= yStartRight");
            // The gap is the larger of the two sides. For example, an end of (10,12) and a later
            // start of (15,30) gives max(5,18) = 18.
            return System.Math.Max(xStartLeft - xEndLeft, xStartRight - xEndRight);
        }
    }
}
