/*
 * Collects departure entries into groups, each exposing an insertion list and a key of original
 * paragraph index and occurrence. The leading group's key uses int.MinValue, and it reports a
 * value only when it holds insertions. An anchored group always reports a value and folds further
 * entries into its anchor through DepartureEntry.Merge.
 */
using Lornetec.Docx.ChangeList.DeparturesTable.Models;

namespace Lornetec.Docx.ChangeList.DeparturesTable.Models;

internal abstract class DepartureGroup
{
    public List<DepartureEntry> Insertions { get; } = [];
    public abstract bool HasValue { get; }
    public abstract DepartureGroupKey Key { get; }
}

internal sealed class LeadingInsertionsGroup : DepartureGroup
{
    public override bool HasValue
        => Insertions.Count > 0;

    public override DepartureGroupKey Key
        => new(int.MinValue, 1);
}

internal sealed class AnchoredDepartureGroup : DepartureGroup
{
    public AnchoredDepartureGroup(int originalParagraphIndex, int occurrence, DepartureEntry anchor)
    {
        OriginalParagraphIndex = originalParagraphIndex;
        Occurrence = occurrence;
        Anchor = anchor;
    }

    public int OriginalParagraphIndex { get; }
    private int Occurrence { get; }
    public DepartureEntry Anchor { get; private set; }
    public override bool HasValue
        => true;

    public override DepartureGroupKey Key
        => new(OriginalParagraphIndex, Occurrence);

    /// <summary>
    /// The anchor keeps its own paragraph, author and preamble fields, since Merge takes those from
    /// its first argument.
    /// </summary>
    public void MergeIntoAnchor(DepartureEntry entry)
        => Anchor = DepartureEntry.Merge(Anchor, entry);
}

/// <summary>
/// As a record struct, two keys are equal only when both the paragraph index and the occurrence
/// match.
/// </summary>
internal readonly record struct DepartureGroupKey(int OriginalParagraphIndex, int Occurrence);
