/*
 * Splits mixed rewrites into deletions and insertions. GroupAdjacentBy cuts the sequence into runs
 * by IsFullRewriteGroup. A run is split only when at least one of its groups is a paired full
 * rewrite, as judged by LayoutAgnosticParagraphInvalidator on the joined atoms of both sides.
 * Every other group is copied in place.
 */
using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.Docx.Compare.LayoutAgnostic;

/// <summary>
/// Detects runs of adjacent full-rewrite groups that contain at least one rewritten pair and
/// rewrites each run as all deletions followed by all insertions, or the reverse when
/// <see cref="LayoutAgnosticOrientation.StructureIsModified"/> is set.
/// </summary>
internal static class FullRewriteSplitter
{
    public static ComparedParagraphSequence Split(
        ComparedParagraphSequence sequence,
        LayoutAgnosticOrientation orientation)
    {
        var result = new List<ParagraphGroup>(sequence.Groups.Count);

        foreach (var segment in sequence.Groups.GroupAdjacentBy(IsFullRewriteGroup))
        {
            // A run made only of one-sided body groups has no rewritten pair, so it is kept as it
            // is.
            if (segment.Key && segment.Any(IsPairedFullRewrite))
            {
                SplitRewriteSegment(segment.ToList(), orientation, result);
                continue;
            }

            result.AddRange(segment);
        }

        return new ComparedParagraphSequence(result);
    }

    private static void SplitRewriteSegment(
        IReadOnlyList<ParagraphGroup> segment,
        LayoutAgnosticOrientation orientation,
        List<ParagraphGroup> result)
    {
        // Each half keeps units in their original group order; for [(A,B), ([],C)] the deletions
        // are [(A,[])] and the insertions are [([],B), ([],C)].
        var deletionHalf = segment.Where(group => group.Left.Count > 0)
            .Select(group => new ParagraphGroup(group.Left, []))
            .ToArray();
        var insertionHalf = segment.Where(group => group.Right.Count > 0)
            .Select(group => new ParagraphGroup([], group.Right))
            .ToArray();

        if (orientation.StructureIsModified)
        {
            result.AddRange(insertionHalf);
            result.AddRange(deletionHalf);
            return;
        }

        result.AddRange(deletionHalf);
        result.AddRange(insertionHalf);
    }

    private static bool IsFullRewriteGroup(ParagraphGroup group)
    {
        return IsPairedFullRewrite(group) || IsBodyFullRewrite(group);
    }

    private static bool IsBodyFullRewrite(ParagraphGroup group)
    {
        // A one-sided group is required: true only when exactly one side is empty, so an empty
        // group or a paired group returns false here.
        if ((group.Left.Count == 0) == (group.Right.Count == 0))
        {
            return false;
        }

        return group.Left.Concat(group.Right)
            .All(unit => !unit.IsOutOfLine && unit.TableCell == null);
    }

    private static bool IsPairedFullRewrite(ParagraphGroup group)
    {
        if (group.Left.Count < 1 || group.Right.Count < 1)
        {
            return false;
        }

        // Out-of-line and table-cell units disqualify the group, so such content never takes part
        // in a split.
        if (group.Left.Concat(group.Right).Any(unit => unit.IsOutOfLine || unit.TableCell != null))
        {
            return false;
        }

        return LayoutAgnosticParagraphInvalidator.IsFullRewrite(
            RevisionMarkupFactory.JoinAtoms(group.Left),
            RevisionMarkupFactory.JoinAtoms(group.Right));
    }
}
