using Lornetec.Docx.ChangeList.DeparturesTable.Models;

namespace Lornetec.Docx.ChangeList.DeparturesTable.Alignment;

/// <summary>
///     Turns one file's ordered departures into its ordered <see cref="DepartureGroup"/>s, assigning each anchored
///     group its per-paragraph occurrence rank.
/// </summary>
internal static class DepartureGroupFactory
{
    /// <summary>
    ///     Groups <paramref name="departures"/> in document order. A leading run of anchorless clauses forms one
    ///     leading insertions group. Each anchored <c>OriginalParagraphIndex</c> run forms (or extends) one group, and
    ///     anchorless clauses that follow it become its insertions. Occurrence ranks increment per paragraph in
    ///     document order.
    /// </summary>
    public static IReadOnlyList<DepartureGroup> Build(List<DepartureEntry> departures)
    {
        var groups = new List<DepartureGroup>();
        var nextOccurrenceByParagraph = new Dictionary<int, int>();
        // Clauses before the first anchored one gather in this leading group; Flush drops it when
        // it holds nothing.
        DepartureGroup current = new LeadingInsertionsGroup();

        void Flush()
        {
            if (current.HasValue)
            {
                groups.Add(current);
            }
        }

        foreach (var departure in departures)
        {
            if (departure.OriginalParagraphIndex is null)
            {
                // Anchorless departures join the current group's insertions.
                current.Insertions.Add(departure);
                continue;
            }

            var paragraphIndex = departure.OriginalParagraphIndex.Value;
            // Only a run that is next to it in document order merges. The same paragraph index met
            // again after another anchor starts a new group with the next occurrence rank.
            if (current is AnchoredDepartureGroup currentGroup && currentGroup.OriginalParagraphIndex == paragraphIndex)
            {
                // Another clause anchored to the same base paragraph stays in the same group: it and the
                // insertions carried so far fold into the anchor.
                foreach (var carried in currentGroup.Insertions)
                {
                    currentGroup.MergeIntoAnchor(carried);
                }

                // The carried insertions were folded into the anchor just above, so clearing them
                // stops them from also showing as insertion rows.
                currentGroup.Insertions.Clear();
                currentGroup.MergeIntoAnchor(departure);
                continue;
            }

            Flush();
            // Occurrence ranks start at 1 and count up per paragraph. For example, paragraph 7
            // anchoring twice, split by paragraph 9, gives keys (7,1) and (7,2).
            var occurrence = nextOccurrenceByParagraph.TryGetValue(paragraphIndex, out var previous)
                ? previous + 1
                : 1;
            nextOccurrenceByParagraph[paragraphIndex] = occurrence;
            current = new AnchoredDepartureGroup(paragraphIndex, occurrence, departure);
        }

        Flush();
        return groups;
    }
}
