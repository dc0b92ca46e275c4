/*
 * Holds one departure as content and context clause lists, change-report items, page and paragraph
 * positions, and a set of included clause ids, and can combine two entries into one. Merge joins
 * the id sets, keeps the first clause, item or comment per key from a and then b, takes a's
 * paragraph, author and preamble fields, and picks the smaller positive page. SubjectClauses and
 * AnchorContextClause are views built on the context clause whose Id equals ParagraphIndex.
 */
using System.Diagnostics.CodeAnalysis;
using System.Text;
using Lornetec.Docx.ChangeList.DeparturesTable.Json;
using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.Docx.ChangeList.DeparturesTable.Models;

public sealed record DepartureEntry
{
    public DepartureEntry(
        IReadOnlyList<ExtendedClauseInfo> ContentClauses,
        IReadOnlyList<ExtendedClauseInfo> ContextClauses,
        IReadOnlyList<ChangesReportItem>? ChangeReportItems,
        int Page,
        int ParagraphIndex,
        int? OriginalParagraphIndex,
        ISet<int> IncludedClauseIds,
        string? Author,
        bool IsPreamble)
    {
        this.ContentClauses = ContentClauses;
        this.ContextClauses = ContextClauses;
        this.ChangeReportItems = ChangeReportItems;
        this.Page = Page;
        this.ParagraphIndex = ParagraphIndex;
        this.OriginalParagraphIndex = OriginalParagraphIndex;
        this.IncludedClauseIds = IncludedClauseIds;
        this.Author = Author;
        this.IsPreamble = IsPreamble;
        // Starts empty because the constructor has no comments parameter; only the init accessor
        // sets it, as Merge does.
        this.ClauseComments = [];
    }

    public IReadOnlyList<ExtendedClauseInfo> ContentClauses { get; init; }

    public IReadOnlyList<ExtendedClauseInfo> ContextClauses { get; init; }

    public IReadOnlyList<ChangesReportItem>? ChangeReportItems { get; init; }

    public int Page { get; init; }

    public int ParagraphIndex { get; init; }

    public int? OriginalParagraphIndex { get; init; }

    public ISet<int> IncludedClauseIds { get; init; }

    public string? Author { get; init; }

    public bool IsPreamble { get; init; }

    public IReadOnlyList<CombinedDeparturesCommentDto> ClauseComments { get; init; }

    /// <summary>
    /// Context clauses come first, then content clauses; a clause present in both lists appears
    /// twice.
    /// </summary>
    public IReadOnlyList<ExtendedClauseInfo> AllClauses
        => [..ContextClauses, ..ContentClauses];

    /// <summary>
    /// The anchor, when one exists, goes ahead of the content clauses; e.g. ParagraphIndex 7 with a
    /// context clause of id 7 and content ids [8, 9] gives [7, 8, 9].
    /// </summary>
    public IReadOnlyList<ExtendedClauseInfo> SubjectClauses =>
        (AnchorContextClause is { } anchor
            ? ContentClauses.Prepend(anchor)
            : ContentClauses).AsReadOnlyList();

    /// <summary>
    /// The anchor paragraph of a departure: the context clause whose id matches its paragraph index.
    /// </summary>
    public ExtendedClauseInfo? AnchorContextClause
        => ContextClauses.FirstOrDefault(a => a.Id == ParagraphIndex);

    public static DepartureEntry Merge(DepartureEntry a, DepartureEntry b)
    {
        // A new set is built, so the merged entry never shares or alters either input's id set.
        var includedClauseIds = new HashSet<int>(a.IncludedClauseIds);
        includedClauseIds.UnionWith(b.IncludedClauseIds);

        // A null ChangeReportItems on either entry is treated as empty, unlike the clause and
        // comment merges whose lists are never null. Items are deduplicated by Identifier, keeping
        // the first seen, so a's copy wins over b's.
        var changeReportItems = (a.ChangeReportItems ?? Array.Empty<ChangesReportItem>())
            .Concat(b.ChangeReportItems ?? Array.Empty<ChangesReportItem>())
            .GroupBy(item => item.Identifier)
            .Select(group => group.First())
            .AsReadOnlyList();

        // Only clauses, ids, change items and comments take anything from b; the paragraph
        // indexes, author and preamble flag are copied from a alone.
        return new DepartureEntry(
            Merge(a.ContentClauses, b.ContentClauses),
            Merge(a.ContextClauses, b.ContextClauses),
            changeReportItems,
            MinPage(a.Page, b.Page),
            a.ParagraphIndex,
            a.OriginalParagraphIndex,
            includedClauseIds,
            a.Author,
            a.IsPreamble)
        {
            ClauseComments = a.ClauseComments
                .Concat(b.ClauseComments)
                .GroupBy(comment => comment.Id)
                .Select(group => group.First())
                .AsReadOnlyList()
        };
    }

    /// <summary>
    /// 1) Preserve the source ordering exactly as in "A + B"
    /// 2) For duplicates with the same id, take the first one encountered
    /// </summary>
    private static IReadOnlyList<ExtendedClauseInfo> Merge(
        IReadOnlyList<ExtendedClauseInfo> a, IReadOnlyList<ExtendedClauseInfo> b)
    {
        // Enumerable.GroupBy yields groups in order of each key's first appearance, which keeps
        // a's order and appends only b's unseen ids; e.g. a [1, 3] and b [3, 2] give [1, 3, 2]
        // holding a's clause 3.
        var merged = a.Concat(b)
            .GroupBy(clause => clause.Id)
            .Select(group => group.First())
            .AsReadOnlyList();
        return merged;
    }

    private static int MinPage(int a, int b)
    {
        // A page of zero or less counts as unknown and yields to the other; e.g. (0, 5) gives 5,
        // (4, 2) gives 2, and (0, -1) gives -1.
        if (a <= 0)
        {
            return b;
        }

        if (b <= 0)
        {
            return a;
        }

        return a < b ? a : b;
    }

    /// <summary>
    /// Outputs follow the constructor's parameter order; ClauseComments is not among them.
    /// </summary>
    public void Deconstruct(
        out IReadOnlyList<ExtendedClauseInfo> ContentClauses,
        out IReadOnlyList<ExtendedClauseInfo> ContextClauses,
        out IReadOnlyList<ChangesReportItem>? ChangeReportItems,
        out int Page,
        out int ParagraphIndex,
        out int? OriginalParagraphIndex,
        out ISet<int> IncludedClauseIds,
        out string? Author,
        out bool IsPreamble)
    {
        ContentClauses = this.ContentClauses;
        ContextClauses = this.ContextClauses;
        ChangeReportItems = this.ChangeReportItems;
        Page = this.Page;
        ParagraphIndex = this.ParagraphIndex;
        OriginalParagraphIndex = this.OriginalParagraphIndex;
        IncludedClauseIds = this.IncludedClauseIds;
        Author = this.Author;
        IsPreamble = this.IsPreamble;
    }

    public override string ToString()
    {
        var stringBuilder = new StringBuilder();
        stringBuilder.Append("DepartureEntry");
        stringBuilder.Append(" { ");
        // PrintMembers returns true when it wrote at least one member, and only then is a space
        // added before the closing brace.
        if (PrintMembers(stringBuilder))
        {
            stringBuilder.Append(' ');
        }

        stringBuilder.Append('}');
        return stringBuilder.ToString();
    }
}
