namespace Lornetec.Bind.Pdf.Assemble;

/// <summary>
/// How sections are numbered in the Index.
/// </summary>
public sealed record NumberingRule(NumberingStart Start, IndexPagesColumn IndexShows = IndexPagesColumn.PageNumbers)
{
    /// <summary>
    /// The default joins range ends with an en dash, not a hyphen.
    /// </summary>
    public string RangeSeparator { get; init; } = "–";

    public bool PerSection { get; init; }

    public string SectionSeparator { get; init; } = "";
}
