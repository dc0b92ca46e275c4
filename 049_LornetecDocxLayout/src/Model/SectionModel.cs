namespace Lornetec.Docx.Layout.Model;

/// <summary>
/// One runway of a laid-out body: the blocks of a document section together with the
/// page geometry and running content that govern it. Sections are <c>w:sectPr</c> ranges;
/// a body with no section properties is a single implicit section, as is a body that
/// declares only its trailing one.
/// </summary>
public sealed record SectionModel(PageSetup PageSetup, IReadOnlyList<DocumentBlock> Blocks) : Node
{
    /// <summary>Running headers for this section.</summary>
    public HeaderFooterSet Headers { get; init; } = HeaderFooterSet.Empty;

    /// <summary>
    /// Running footers for this section, resolved the same way as headers from the default, first
    /// and even sets.
    /// </summary>
    public HeaderFooterSet Footers { get; init; } = HeaderFooterSet.Empty;

    /// <summary>
    /// Whether this section uses the distinct <c>first</c> header/footer at its head —
    /// <c>w:titlePg</c> inside its own <c>sectPr</c>.
    /// </summary>
    public bool HasTitlePage { get; init; }

    /// <summary>How this section meets its predecessor — the type of <c>w:sectPr/w:type</c>.</summary>
    public SectionBreakType Start { get; init; }

    /// <summary>
    /// The paragraph mark this section's closing <c>sectPr</c> sits on — present only on
    /// split sections, whose mark was pulled out of <see cref="Blocks"/>. A revision
    /// recorded on the mark lives in these properties. Null means nothing of the mark
    /// survives.
    /// </summary>
    public ParagraphProperties? AbsorbedMarkProperties { get; init; }
}

/// <summary>
/// A section's running content: the <c>default</c> set plus, when the section declares
/// the distinct kinds, the <c>first</c> (one page, <c>w:titlePg</c>) and <c>even</c>
/// (one per two pages, <c>w:evenAndOddHeaders</c>) overrides.
/// </summary>
public sealed record HeaderFooterSet(
    IReadOnlyList<DocumentBlock>? Default,
    IReadOnlyList<DocumentBlock>? First,
    IReadOnlyList<DocumentBlock>? Even)
{
    /// <summary>
    /// One shared instance stands for "no running content", with all three lists null.
    /// </summary>
    public static HeaderFooterSet Empty { get; } = new(null, null, null);
}
