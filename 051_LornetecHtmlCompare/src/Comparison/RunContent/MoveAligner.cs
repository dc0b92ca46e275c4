/*
 * Maps atom indices on one input side to positions in the combined move-atom list. It does this
 * with a sorted list of landmarks, each a source index paired with a diff index. Callers add
 * landmarks in non-decreasing order, then ToDiff shifts each end of a span by the offset of the
 * closest landmark at or below it.
 */
using System.Collections.Generic;
using System.Linq;
using Lornetec.Html.Compare.Comparison.Moves;
using Lornetec.Utilities.NetStandard.Algorithms;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Utilities.NetStandard.Extensions;


namespace Lornetec.Html.Compare.Comparison.RunContent;

/// <remarks>
/// A left-biased greedy interval alignment.
/// </remarks>
internal class MoveAligner {
    private readonly List<Landmark> _alignments;

    /// <summary>
    /// Only a larger offset is recorded, since an equal offset is already implied by the previous
    /// landmark. A larger offset at the same source index replaces that landmark: after (3,5) with
    /// offset 2, adding (3,7) leaves (3,7) with offset 4.
    /// </summary>
    public void Add(int SourceIndex, int DiffIndex) {
        var prev = _alignments.Last();
        var curr = new Landmark(SourceIndex, DiffIndex);
        Assert.That(curr.SourceIndex >= prev.SourceIndex && curr.Offset >= prev.Offset,
            "curr.SourceIndex >= prev.SourceIndex && curr.Offset >= prev.Offset");

        if (curr.Offset > prev.Offset) {
            if (prev.SourceIndex == curr.SourceIndex) {
                _alignments[^1] = curr;
            }
            else {
                _alignments.Add(curr);
            }
        }
    }

    public AtomSpan ToDiff(AtomSpan span) {
        var from = AtomOffset(span.From);
        var to = AtomOffset(span.To);
        return new AtomSpan(from, to - from);
    }

    private int AtomOffset(in int a) {
        var alignment = Alignment(a);
        return a + alignment.Offset;
    }

    private Landmark Alignment(in int a) {
        var i = _alignments.BinarySearchForInfimum(a, l => l.SourceIndex).AssertHasValue();
        return _alignments[i];
    }

    public MoveAligner() {
        // The (-1,-1) sentinel has offset 0, so any index of zero or more before the first real
        // landmark maps to itself.
        _alignments = [new(-1, -1)];
    }

    private record Landmark(int SourceIndex, int DiffIndex)
    {
        public int Offset => DiffIndex - SourceIndex;
    }
}
