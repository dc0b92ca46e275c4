namespace Lornetec.Bind.Pdf.Assemble;

/// <summary>
/// Ordered columns and layout switches of an auto-generated index. Generic
/// document terms only — no court rule decides any member's content or
/// default, and none carries a domain-specific metadata tag.
/// </summary>
/// <param name="Columns">Column set, in display order.</param>
/// <param name="GroupBySection">
/// Whether a split heading carries its section's items into a continuation
/// block.
/// </param>
public sealed record IndexTemplate(IReadOnlyList<IndexColumn> Columns, bool GroupBySection)
{
    /// <summary>Format for a displayed date; how the index renders dates.</summary>
    public IndexDateFormat DateFormat { get; init; } = IndexDateFormat.Iso;

    /// <summary>
    /// Non-empty strictly-ascending ladder of per-page row counts.
    /// </summary>
    public IReadOnlyList<int> LinesPerPage { get; init; } = [14, 27, 36];

    /// <summary>How a superseded row — see <see cref="IndexItem.Superseded"/> — displays.</summary>
    public IndexStruckOut StruckOut { get; init; } = IndexStruckOut.Dim;
}
