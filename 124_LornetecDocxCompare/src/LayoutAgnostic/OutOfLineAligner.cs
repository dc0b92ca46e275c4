/*
 * Folds floating left-side paragraphs of footnote, endnote or comment kind into a list of
 * paragraph groups by matching them against right paragraphs that have no left partner. Attach
 * matches through OutOfLineBlockMatcher and removes matched right paragraphs from their right-only
 * groups. It then appends one group per match, followed by one left-only group per unmatched
 * floating paragraph, after the body groups. Note paragraphs in a match get their reference mark
 * replaced by literal mark text through PrefixedNoteMark.
 */
using Lornetec.BipartiteMatching.Algorithms;
using Lornetec.Docx.Schema;
using Lornetec.Xml;

namespace Lornetec.Docx.Compare.LayoutAgnostic;

internal static class OutOfLineAligner
{
    public static IReadOnlyList<ParagraphGroup> Attach(
        IReadOnlyList<ParagraphGroup> bodyGroups,
        IReadOnlyList<ParagraphUnit> leftFloating)
    {
        if (leftFloating.Count == 0)
        {
            return bodyGroups;
        }

        // Pair floating left paragraphs with right paragraphs of groups that
        // only have a right side.
        var leftBody = bodyGroups.Where(group => group.Left.Count == 0 && group.Right.Count > 0)
            .SelectMany(group => group.Right)
            .ToList();
        // An edge is kept only if IsUsefulMatch accepts it and the matched text is at least half
        // the left text. For example, 30 matched of 50 gives 60 >= 50 and passes, while 20 of 50
        // gives 40 and fails. Each resulting pair joins one or more left units to a single right
        // unit.
        var pairs = OutOfLineBlockMatcher.Match(
            leftFloating,
            leftBody,
            edge => ParagraphSimilarity.IsUsefulMatch(edge.MatchingTextLen, edge.LeftTextLen, edge.RightTextLen)
                    && edge.MatchingTextLen * 2 >= edge.LeftTextLen,
            8);
        // Units are compared by identity, so two distinct units with equal contents are still told
        // apart.
        var paired = new HashSet<ParagraphUnit>(pairs.Select(pair => pair.Right), ReferenceEqualityComparer.Instance);
        var claimed = new HashSet<ParagraphUnit>(pairs.SelectMany(pair => pair.Left), ReferenceEqualityComparer.Instance);

        var result = new List<ParagraphGroup>();
        foreach (var group in bodyGroups)
        {
            if (group.Left.Count == 0 && group.Right.Count > 0)
            {
                // Right paragraphs taken by a pair leave the group; the rest
                // stay on their own.
                var remaining = group.Right.Where(unit => !paired.Contains(unit)).ToList();
                // A right-only group that matching has emptied is dropped rather than kept as an
                // empty group.
                if (remaining.Count > 0)
                {
                    result.Add(new ParagraphGroup(Array.Empty<ParagraphUnit>(), remaining));
                }
            }
            else
            {
                result.Add(group);
            }
        }

        foreach (var (originals, copy) in pairs)
        {
            // Only footnote or endnote units with a NoteMark are rewritten; comment units and
            // units without a mark pass through unchanged.
            var body = originals.Select(original => original.Kind is OutOfLineKind.Footnote or OutOfLineKind.Endnote && original.NoteMark is not null
                ? PrefixedNoteMark(original, original.NoteMark)
                : original).ToList();
            result.Add(new ParagraphGroup(body, new[] { copy }));
        }

        // Floating left paragraphs without a partner stand alone.
        foreach (var unit in leftFloating)
        {
            if (!claimed.Contains(unit))
            {
                result.Add(new ParagraphGroup(new[] { unit }, Array.Empty<ParagraphUnit>()));
            }
        }

        return result;
    }

    // Replaces the note's reference mark with the mark text, formatted like
    // the reference.
    private static ParagraphUnit PrefixedNoteMark(ParagraphUnit original, string noteMark)
    {
        // The run properties come from the first note reference atom, or are null if there is
        // none, and every note reference atom is then dropped. For mark "12" the unit gains
        // TextAtoms '1' and '2', and its Text becomes "12" followed by the old text.
        var reference = original.Atoms.FirstOrDefault(atom => IsNoteReference(atom))?.RunProperties;
        var prefix = new List<ParagraphAtom>();
        foreach (var character in noteMark)
        {
            prefix.Add(new TextAtom(character, character, reference));
        }

        prefix.AddRange(original.Atoms.Where(atom => !IsNoteReference(atom)));
        // The with expression builds a new unit and leaves the original unchanged.
        var copy = original with
        {
            Text = noteMark + original.Text,
            Atoms = prefix,
        };
        return copy;
    }

    private static bool IsNoteReference(ParagraphAtom atom)
        => atom is ReferenceAtom r
           && (r.Reference.Name == XNames.W.footnoteRef || r.Reference.Name == XNames.W.endnoteRef);
}
