using Lornetec.Bind.Text;

namespace Lornetec.Bind.Pdf.Assemble;

/// <summary>
/// Everything the assembler needs: the paper to print on, the document tree, the two independent
/// numbering axes, the purely visual stamps, the optional front matter, and the bookmark text template.
/// </summary>
public sealed record AssemblyRequest(
    PaperSize Paper,
    IReadOnlyList<AssemblyNode> Root,
    NumberingRule Numbering,
    IReadOnlyList<StampRule> Stamps,
    FrontMatterRequest? FrontMatter)
{
    /// <summary>The bookmark title template (default <c>{title}</c>).</summary>
    public string BookmarkTemplate { get; init; } = "{title}";

    /// <summary>The watermark to paint on every assembled page (e.g. an archive copy's provenance line), or
    /// <c>null</c> for none.</summary>
    public WatermarkRule? Watermark { get; init; }

    /// <summary>Document metadata for the bundle.</summary>
    public OutputProperties Properties { get; init; } = new();

    /// <summary>Encryption settings; null leaves the PDF unencrypted.</summary>
    public OutputProtection? Protection { get; init; }

    /// <summary>Download-name hint for <see cref="OutputPdf.FileName"/>.</summary>
    public string FileName { get; init; } = "bundle.pdf";

    /// <summary>
    /// When true, validation failures still produce a PDF (with the findings attached) instead of failing
    /// the request outright. Default false.
    /// </summary>
    public bool Preview { get; init; }

    /// <summary>
    /// When <see cref="Preview"/> is false, ask a page-accurate renderer (Ghostscript) whether any text
    /// still collides with an appendix box; a confirmed collision then fails the request. On by default;
    /// always permitted when <see cref="Preview"/> is true (it only ever adds findings then).
    /// </summary>
    public bool Verify { get; init; } = true;

    /// <summary>Fixed measurements for the appendix boxes.</summary>
    public BoxStyle Box { get; init; } = new(0u, 0xFFFFFFu, 8f);

    /// <summary>
    /// When true, each appendix box gets a reason-for-change column and appendix change links gain a
    /// highlight border too. Default false.
    /// </summary>
    public bool ReasonLabels { get; init; }
}

/// <summary>
/// Source-text redaction: the crossing spans and covered images (points, source-page space) plus the
/// audit reasons.
/// <para><see cref="WholePage"/> wipes the ENTIRE body page instead of dropping crossing items — the
/// answer for a page that is only a FIGURE: a half-covered picture would leak.
/// </para></summary>
public sealed record SourceRedaction(
    IReadOnlyList<Quad> Rects,
    IReadOnlyList<Quad> WholeImages,
    bool WholePage)
{
    /// <summary>The rects and whole images as one sequence. Empty once <see cref="WholePage"/> is set
    /// (checked first).</summary>
    public IEnumerable<Quad> Areas => WholePage ? [] : Rects.Concat(WholeImages);

    /// <summary>The audit strings for the covered source boxes/images (empty by default).</summary>
    public IReadOnlyList<string> Reasons { get; init; } = [];
}

/// <summary>
/// One REFERENCE&rarr;target internal link, located on its drawn page (in page points, 1-based page).
/// </summary>
public sealed record LinkMark(int Page, Quad Rect, string Target)
{
    /// <summary>
    /// Why this link can't resolve, or <c>null</c> when it's resolvable — geometric first (the link's
    /// quad inside a redaction), then the caller's output-set check.
    /// </summary>
    public string? Unresolved(SourceRedaction? redaction, Func<string, bool> isOutput)
    {
        // WholePage is tested separately because Areas is empty once it is set, so Any alone would
        // never fire. The geometric check runs first, so a link that is both redacted and aimed at
        // missing output reports "inRedaction", and isOutput is only called when the link is not
        // covered.
        if (redaction is not null
            && (redaction.WholePage || redaction.Areas.Any(a => Overlaps(Rect, a))))
            return "inRedaction";

        return isOutput(Target) ? null : "targetNotOutput";
    }

    /// <summary>
    /// Overlap of the bounding boxes, not of the quads themselves. A rotated or skewed quad can
    /// therefore count as overlapping an area it does not actually touch.
    /// </summary>
    private static bool Overlaps(Quad x, Quad y)
    {
        var ax = Extent(x);
        var ay = Extent(y);
        // Edges that touch or sit up to 0.01 pt apart still count as overlapping. For example, a
        // link spanning x 100–150 and an area starting at x 150.005 overlap, because 150.005 < 150
        // + 0.01.
        const double fuzz = 0.01;
        return ax.X0 < ay.X1 + fuzz && ay.X0 < ax.X1 + fuzz
            && ax.Y0 < ay.Y1 + fuzz && ay.Y0 < ax.Y1 + fuzz;
    }

    /// <summary>
    /// Corner order is not assumed. Taking the min and max over all four points gives the same box
    /// whichever corner is P0.
    /// </summary>
    private static (double X0, double Y0, double X1, double Y1) Extent(Quad q) => (
        Math.Min(Math.Min(q.P0.X, q.P1.X), Math.Min(q.P2.X, q.P3.X)),
        Math.Min(Math.Min(q.P0.Y, q.P1.Y), Math.Min(q.P2.Y, q.P3.Y)),
        Math.Max(Math.Max(q.P0.X, q.P1.X), Math.Max(q.P2.X, q.P3.X)),
        Math.Max(Math.Max(q.P0.Y, q.P1.Y), Math.Max(q.P2.Y, q.P3.Y)));
}
