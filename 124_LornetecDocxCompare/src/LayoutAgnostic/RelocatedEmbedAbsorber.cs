/*
 * Merges a lone image-only body paragraph, inserted or deleted by itself, into an adjacent group
 * that changed on both sides. The merge happens only when that neighbour's other side holds every
 * placeholder character of the fragment and its own side holds none of them. Absorb scans the
 * groups once and asks relocatedDonor to check the previous neighbour, then the next. It then
 * splices the fragment into the donor's matching side through withFragment, keeping body order.
 */
namespace Lornetec.Docx.Compare.LayoutAgnostic;

/// <summary>
/// Folds embedded-object fragments that a block move relocated away from the
/// move anchor they belong with back into that anchor's structure.
/// </summary>
internal static class RelocatedEmbedAbsorber
{
    /// <summary>
    /// True for image-only body content with placeholder text, outside any
    /// table.
    /// </summary>
    private static bool qualifies(ParagraphUnit a) =>
        a.IsImageOnly && a.Text.Length > 0 && a.TableCell is null
        && a.Kind == OutOfLineKind.Body;

    /// <summary>
    /// True when <paramref name="unit"/> is image-only content whose text is
    /// wholly contained in <paramref name="oppositeText"/>.
    /// </summary>
    public static bool Corresponds(string oppositeText, ParagraphUnit unit)
    {
        // Each character is tested on its own through Contains(char), so order and repeats do not
        // matter; the length check stops an empty text from passing vacuously.
        return unit.IsImageOnly && unit.Text.Length > 0
            && unit.Text.All(oppositeText.Contains);
    }

    public static List<ParagraphGroup> Absorb(IEnumerable<ParagraphGroup> groups)
    {
        var input = groups.ToList();
        for (var index = 0; index < input.Count; index++)
        {
            var group = input[index];
            bool inserted = group.Left.Count == 0
                && group.Right.Count == 1 && qualifies(group.Right[0]);
            bool deleted = group.Right.Count == 0
                && group.Left.Count == 1 && qualifies(group.Left[0])
                && group.Left[0].SourceParagraph is not null;

            if (!inserted && !deleted) continue;

            var fragment = inserted ? group.Right[0] : group.Left[0];
            int target = relocatedDonor(input, index, fragment, inserted);
            if (target < 0) continue;

            var donor = input[target];
            input[target] = inserted
                ? donor with { Right = withFragment(donor.Right, fragment, target > index) }
                : donor with { Left = withFragment(donor.Left, fragment, target > index) };
            // The absorbed group is dropped and the index stepped back, so the group that slides
            // into this slot is examined next rather than skipped.
            input.RemoveAt(index);
            index--;
        }

        return input;
    }

    private static int relocatedDonor(
        IReadOnlyList<ParagraphGroup> groups,
        int index,
        ParagraphUnit fragment,
        bool inserted
    )
    {
        // The previous neighbour is tried first, and the first match wins.
        foreach (var entry in new[] { index - 1, index + 1 })
        {
            if (entry < 0 || entry >= groups.Count) continue;

            var donor = groups[entry];
            if (donor.Left.Count == 0 || donor.Right.Count == 0) continue;

            string shown = textOf(inserted ? donor.Left : donor.Right);
            string opposite = textOf(inserted ? donor.Right : donor.Left);
            // With an inserted fragment "X", a donor with Left "aXb" and Right "ab" matches, so
            // "X" is added to Right.
            if (fragment.Text.All(sentinel =>
                shown.Contains(sentinel) && !opposite.Contains(sentinel)))
            {
                return entry;
            }
        }

        return -1;
    }

    private static string textOf(IReadOnlyList<ParagraphUnit> slot) =>
        string.Concat(slot.Select(unit => unit.Text));

    /// <summary>
    /// Leading is true when the donor follows the fragment, so the fragment stays ahead of the
    /// donor's own units.
    /// </summary>
    private static IReadOnlyList<ParagraphUnit> withFragment(
        IReadOnlyList<ParagraphUnit> slot,
        ParagraphUnit fragment,
        bool leading
    ) => leading
        ? new[] { fragment }.Concat(slot).ToList()
        : slot.Append(fragment).ToList();
}
