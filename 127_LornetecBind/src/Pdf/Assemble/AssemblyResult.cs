
namespace Lornetec.Bind.Pdf.Assemble;

/// <summary>
/// Where an index entry's text sits on the finished sheet — the box the whole
/// entry occupies, its label and its pages together, so a click anywhere along
/// the line takes the reader to the item.
///
/// <para>
/// The rectangle is in PDF points, origin at the bottom-left of the sheet, and
/// <see cref="Page"/> is 0-based. The <c>/Link</c> annotation <see cref="IndexRenderer"/>
/// writes carries the same rectangle.
/// </para>
/// </summary>
/// <param name="EntryId">The index entry this is.</param>
/// <param name="Page">The 0-based page the entry's text is on.</param>
/// <param name="X0">Left edge.</param>
/// <param name="Y0">Bottom edge.</param>
/// <param name="X1">Right edge.</param>
/// <param name="Y1">Top edge.</param>
public sealed record IndexLink(string EntryId, int Page, double X0, double Y0, double X1, double Y1)
{
    /// <summary>Optional extra coordinates for the entry's page-number cell; null unless set.</summary>
    public double[] PagesCell { get; init; }
}

/// <summary>
/// The assembled file, after every phase, with no errors.
/// </summary>
/// <remarks>
/// <para><paramref name="PageCount"/> is the file's page count.</para>
/// <para>
/// <paramref name="FrontMatterPages"/> is the logical pages with a cover before
/// them — zero or one — and <paramref name="CoverPages"/> says whether that
/// sheet exists: a padding blank would be indistinguishable from a real
/// front-matter page otherwise.
/// </para>
/// <para>
/// <paramref name="LayoutPasses"/> is how many layout attempts it took.
/// Normally 1; more means the layout had to be re-run after an item's size fell
/// outside what the catalog allowed for it (see
/// <see cref="EstimatedHeightTolerance"/>).
/// </para>
/// <para>
/// <paramref name="Entries"/> says where every placed item landed. A receipt
/// writer works from it per order; a check compares what it asked for against it.
/// </para>
/// <para>
/// <paramref name="Pages"/> is one per output page in order, which is what a
/// caller holding their own parent copy needs in order to import the right page
/// of it for each slot a stamp landed on. Program-originated pages (a cover, an
/// ad) have no source and are marked as such rather than given an invented one.
/// </para>
/// <para>
/// <paramref name="Stamps"/> is every text stamp placed and where.
/// </para>
/// <para>
/// <paramref name="Warnings"/> is every non-fatal problem found while building —
/// e.g. a template a catalog declared that wasn't supplied.
/// </para>
/// <para>
/// <paramref name="IndexLinks"/> is where each index entry's text sits on the
/// finished sheet — the box the entry occupies, its label and its pages
/// together, so a click anywhere along the line takes the reader to the item.
/// Empty when there is no index. Rectangles are in PDF points, with the origin
/// at the bottom-left of the sheet, and <see cref="IndexLink.Page"/> is 0-based.
/// </para>
/// <para>
/// <paramref name="PageLabelRanges"/> is how many page-label ranges were
/// written — zero means the finished file carries no printed numbering at all.
/// </para>
/// <para>
/// <paramref name="Verification"/> records what the reader-trusted page count
/// was compared against.
/// </para>
/// <para>
/// <paramref name="Timings"/> is how long each phase took, in execution order.
/// </para>
/// </remarks>
public sealed record AssemblyResult(
    int PageCount,
    int FrontMatterPages,
    int CoverPages,
    int LayoutPasses,
    IReadOnlyList<EntryPlacement> Entries,
    IReadOnlyList<PageSource> Pages,
    IReadOnlyList<PlacedStamp> Stamps,
    IReadOnlyList<StampWarning> Warnings,
    IReadOnlyList<IndexLink> IndexLinks,
    int PageLabelRanges,
    AssemblyVerification Verification,
    IReadOnlyList<(string Name, TimeSpan Elapsed)> Timings)
{
    /// <summary>
    /// Whether the file this reports was written to its output path.
    ///
    /// <para>
    /// False when writing was not requested (e.g. building for a check): the
    /// result is still complete, just not persisted.
    /// </para>
    /// </summary>
    public bool Written { get; init; }

    /// <summary>
    /// Link problems reported alongside the result — empty unless set.
    /// </summary>
    public IReadOnlyList<LinkWarning> LinkWarnings { get; init; } = [];
}
