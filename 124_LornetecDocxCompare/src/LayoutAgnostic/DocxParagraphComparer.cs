/*
 * Builds the compared paragraph sequence for two documents. Body units are aligned first, then the
 * left side's out-of-line units are attached to those groups. Right-only units that repeat nearby
 * left diagram text are then dropped, relocated embeds are absorbed, and aligned comment groups
 * are appended. The two-argument overload aligns the lists directly and skips the out-of-line,
 * diagram-row and comment stages.
 */
using Lornetec.BipartiteMatching;
using Lornetec.Monitoring;
using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.Docx.Compare.LayoutAgnostic;

internal static class DocxParagraphComparer
{
    public static ComparedParagraphSequence Compare(
        IReadOnlyList<ParagraphUnit> left,
        IReadOnlyList<ParagraphUnit> right,
        IReadOnlyList<ParagraphUnit> leftComments,
        IReadOnlyList<ParagraphUnit> rightComments)
    {
        // Holds every non-body left unit; FlowAligner.Align only looks at Body units, so
        // OutOfLineAligner.Attach needs these to place the rest.
        var parent = left.Where(unit => unit.Kind != OutOfLineKind.Body).ToList();

        var groups = RelocatedEmbedAbsorber.Absorb(
            PreferFlowedContentRows(OutOfLineAligner.Attach(FlowAligner.Align(left, right), parent)));

        // Comment groups are added after all content groups, so they always end the sequence.
        groups.AddRange(CommentAligner.Align(leftComments, rightComments));

        return new ComparedParagraphSequence(groups);
    }

    /// <summary>
    /// Trims right-only groups: a right unit is dropped when its text equals a non-empty Diagram
    /// unit's text on the left of a paired group at most three positions away. A right-only group
    /// left with no units is removed. Left-only, paired and empty groups pass through unchanged.
    /// </summary>
    private static List<ParagraphGroup> PreferFlowedContentRows(IEnumerable<ParagraphGroup> groups)
    {
        var realContentGroups = groups.ToList();
        var flowedRowAfterGroup = new Dictionary<int, HashSet<string>>();

        for (var i = 0; i < realContentGroups.Count; i++)
        {
            // Only paired groups record diagram rows.
            if (realContentGroups[i].Left.Count == 0 || realContentGroups[i].Right.Count == 0)
            {
                continue;
            }

            var rowsAfterGroup = realContentGroups[i].Left
                .Where(unit => unit.Kind == OutOfLineKind.Diagram && unit.Text.Length > 0)
                .Select(unit => unit.Text)
                .ToHashSet();

            if (rowsAfterGroup.Count > 0)
            {
                flowedRowAfterGroup[i] = rowsAfterGroup;
            }
        }

        // With no recorded diagram rows nothing can match, so the copied list is returned
        // unchanged.
        if (flowedRowAfterGroup.Count == 0)
        {
            return realContentGroups;
        }

        var result = new List<ParagraphGroup>();

        for (var i = 0; i < realContentGroups.Count; i++)
        {
            var group = realContentGroups[i];

            if (group.Left.Count > 0 || group.Right.Count == 0)
            {
                result.Add(group);
                continue;
            }

            var unflowedPrintedRows = group.Right
                .Where(unit => !FlowedRowReferenceRecovery(unit.Text, i, flowedRowAfterGroup))
                .ToList();

            if (unflowedPrintedRows.Count > 0)
            {
                result.Add(new ParagraphGroup(group.Left, unflowedPrintedRows));
            }
        }

        return result;
    }

    private static bool FlowedRowReferenceRecovery(
        string text,
        int groupIndex,
        IReadOnlyDictionary<int, HashSet<string>> flowedRowAfterGroup)
    {
        // The window covers groupIndex-3 through groupIndex+3; for group 5 that is groups 2 to 8.
        // Indexes below zero or past the end simply miss in the dictionary, and text must match
        // exactly.
        return Enumerable.Range(groupIndex - 3, 7).Any(j =>
            flowedRowAfterGroup.TryGetValue(j, out var rows) && rows.Contains(text));
    }

    public static ComparedParagraphSequence Compare(
        IReadOnlyList<ParagraphUnit> left,
        IReadOnlyList<ParagraphUnit> right)
    {
        return new ComparedParagraphSequence(
            RelocatedEmbedAbsorber.Absorb(ParagraphGroupAligner.Align(left, right)));
    }
}
