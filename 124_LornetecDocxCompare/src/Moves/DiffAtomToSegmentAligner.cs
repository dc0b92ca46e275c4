/*
 * Walks a stream of diff atoms and groups consecutive atoms under the deletion and insertion
 * segments of two padded segment collections. A padding atom closes a group: the atoms collected
 * so far on its side are yielded together with the next segment from that side's enumerator.
 * Between moveToRangeStart and moveToRangeEnd, non-padding atoms are filed as insertions and
 * deletion padding is ignored. Both segment enumerators are created once at construction and
 * advanced only by AlignSegments. At the end both are asserted to be exhausted, and Dispose
 * releases them.
 */
using Lornetec.Docx.Compare.Diff.Atom;
using Lornetec.Docx.Schema;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.Docx.Compare.Moves;

internal sealed class DiffAtomToSegmentAligner(
    PaddedSegmentCollection delSegments,
    PaddedSegmentCollection insSegments,
    IEnumerable<IDifferenceAtom> differenceAtoms) : IDisposable
{
    /// <summary>
    /// Undiscovered means outside a move-to range, and InsertMove means inside one. UpdateState
    /// switches between them.
    /// </summary>
    private enum AlignmentState
    {
        Undiscovered,
        InsertMove
    }

    private enum DiffType
    {
        Deletion,
        Insertion
    }

    private IEnumerator<Segment> DelSegments { get; } = delSegments.GetEnumerator();
    private IEnumerator<Segment> InsSegments { get; } = insSegments.GetEnumerator();
    private IEnumerable<IDifferenceAtom> UnalignedDiffAtoms { get; } = differenceAtoms;
    private char DelPadding { get; } = delSegments.PaddingCharacter;
    private char InsPadding { get; } = insSegments.PaddingCharacter;

    private AlignmentState State { get; set; }

    /// <summary>
    /// Runs lazily and resets State at the start. For example, with deletion atoms a and b followed
    /// by a deletion-padding atom, it yields (first deletion segment, [a, b]).
    /// </summary>
    public IEnumerable<(Segment? SegmentOrNull, List<IDifferenceAtom> DiffAtomsForSegment)> AlignSegments()
    {
        State = AlignmentState.Undiscovered;

        List<IDifferenceAtom> segmentDeletionDiffAtoms = [];
        List<IDifferenceAtom> segmentInsertionDiffAtoms = [];

        using IEnumerator<IDifferenceAtom> enumerator = UnalignedDiffAtoms.GetEnumerator();

        while (enumerator.MoveNext())
        {
            IDifferenceAtom diffAtom = enumerator.Current;
            DiffType type = GetDiffType(diffAtom);

            // The padding check comes before UpdateState, so a padding atom never changes the
            // state.
            if (IsPaddingAtom(diffAtom))
            {
                // Inside a move-to range, deletion padding is skipped, so it neither closes a
                // group nor uses up a deletion segment.
                if (State == AlignmentState.InsertMove && diffAtom.Value == DelPadding)
                {
                    continue;
                }

                //In this scenario, our comparison doesn't align with our accounted segments
                //So we should match our diff atoms with our accounted segments
                switch (type)
                {
                    case DiffType.Deletion:
                        // If no atoms were collected, no segment is consumed, so back-to-back
                        // padding atoms never skip a segment.
                        if (segmentDeletionDiffAtoms.Any())
                        {
                            Assert.That(DelSegments.MoveNext(), "hasDelSegment");
                            Assert.That(DelSegments.Current!.OriginalAtoms.Any(), "_delSegments.Current!.OriginalAtoms.Any()");
                            yield return (DelSegments.Current, segmentDeletionDiffAtoms);
                            segmentDeletionDiffAtoms = [];
                        }
                           
                        break;
                    case DiffType.Insertion:
                        if (segmentInsertionDiffAtoms.Any())
                        {
                            Assert.That(InsSegments.MoveNext(), "hasInsSegment");
                            Assert.That(InsSegments.Current!.OriginalAtoms.Any(), "_insSegments.Current!.OriginalAtoms.Any()");
                            yield return (InsSegments.Current, segmentInsertionDiffAtoms);
                            segmentInsertionDiffAtoms = [];
                        }
                        break;
                }

                continue;
            }

            // A range atom switches the state first and is then filed like any other atom,
            // including the moveToRangeStart atom itself.
            UpdateState(diffAtom);

            if (State == AlignmentState.InsertMove)
            {
                // Inside a move, left-side zero-weight atoms are dropped. Everything else,
                // deletions included, counts toward the insertion group.
                if (diffAtom.LeftAtom is not null
                    && diffAtom.LeftAtom.Element.Name.IsAnyOf(MarkupClass.ZeroWeightElements))
                {
                    continue;
                }

                segmentInsertionDiffAtoms.Add(diffAtom);
                continue;
            }

            switch (type)
            {
                case DiffType.Deletion:
                    segmentDeletionDiffAtoms.Add(diffAtom);
                    break;
                case DiffType.Insertion:
                    segmentInsertionDiffAtoms.Add(diffAtom);
                    break;
            }
        }

        // Every segment must have been matched to a group. A segment left over fails the
        // assertion.
        Assert.That(!DelSegments.MoveNext(), "!_delSegments.MoveNext()");
        Assert.That(!InsSegments.MoveNext(), "!_insSegments.MoveNext()");
    }

    private void UpdateState(IDifferenceAtom diffAtom)
    {
        if (diffAtom is not MoveRangeAtom rangeAtom)
        {
            return;
        }

        if (rangeAtom.XName == XNames.W.moveToRangeStart)
        {
            State = AlignmentState.InsertMove;
        }
        else if (rangeAtom.XName == XNames.W.moveToRangeEnd)
        {
            State = AlignmentState.Undiscovered;
        }
    }

    /// <summary>
    /// A left atom wins over a right atom. A range atom with neither side counts as a deletion only
    /// for moveFrom markers. Anything else throws.
    /// </summary>
    private static DiffType GetDiffType(IDifferenceAtom diffAtom)
    {
        if (diffAtom.LeftAtom is not null)
        {
            return DiffType.Deletion;
        }

        if (diffAtom.RightAtom is not null)
        {
            return DiffType.Insertion;
        }

        if (diffAtom is MoveRangeAtom rangeAtom)
        {
            return rangeAtom.XName.IsAnyOf(
                XNames.W.moveFromRangeStart,
                XNames.W.moveFromRangeEnd)
                ? DiffType.Deletion
                : DiffType.Insertion;
        }
        throw new MoveDetectionException();
    }

    /// <summary>
    /// An atom counts as padding if either of its sides holds that side's padding character.
    /// </summary>
    private bool IsPaddingAtom(IDifferenceAtom diffAtom)
        => diffAtom.LeftAtom?.Value == DelPadding || diffAtom.RightAtom?.Value == InsPadding;

    public void Dispose()
    {
        DelSegments.Dispose();
        InsSegments.Dispose();
    }
}
