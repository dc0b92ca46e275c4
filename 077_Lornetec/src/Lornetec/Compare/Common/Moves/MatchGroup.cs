/*
 * Collects skip-list nodes holding match operations into one cluster and keeps their summed match
 * length. Merging appends the other group's nodes, so First and Last assume groups are merged in
 * key order. The distance between two groups is the larger of the left and right gaps.
 */
using Lornetec.Collections;
using Lornetec.Utilities.NetStandard.Diagnostics;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Lornetec.Compare.Common.Moves;

internal class MatchGroup
{
    private List<ISkipListNode<Key, Operation>> Nodes
    {
        get;
    }

    public int Length
    {
        get;
        private set;
    }

    public ISkipListNode<Key, Operation> First() => Nodes.First();

    public ISkipListNode<Key, Operation> Last() => Nodes.Last();

    public MatchGroup(ISkipListNode<Key, Operation> node)
    {
        Nodes = [node];
        Length = GetMatchLength(node: node);
    }

    public void Merge(MatchGroup other)
    {
        Nodes.AddRange(
            other.Nodes);
        Length += other.Length;
    }

    /// <summary>
    /// Throws on the cast unless the node holds an Equal operation.
    /// </summary>
    private static int GetMatchLength(ISkipListNode<Key, Operation> node) => ((Equal) node.Value).Eq.Length;

    public int DistanceTo(MatchGroup other) => (Last().Key < other.First().Key) ? GapTo(later: other) : other.GapTo(later: this);

    private int GapTo(MatchGroup later)
    {
        (int yStartLeft, int yStartRight) = later.First().Key;
        (int xEndLeft, int xEndRight) = Last().Key + Last().Value;
        Assert.That(xEndLeft <= yStartLeft, "xEndLeft <= yStartLeft");
        Assert.That(xEndRight <= yStartRight, "xEndRight <= yStartRight");
        // Example: the earlier group ends at (10, 12) and the later starts at (15, 13), so the gap
        // is max(5, 1) = 5.
        return Math.Max(yStartLeft - xEndLeft, yStartRight - xEndRight);
    }
}
