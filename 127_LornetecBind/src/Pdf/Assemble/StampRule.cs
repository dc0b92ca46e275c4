namespace Lornetec.Bind.Pdf.Assemble;

/// <summary>
/// One stamp rule: page-number token text, the page edge to anchor along, the within-edge
/// alignment, where in the document the stamp applies, and the chosen font.
/// </summary>
/// <param name="Content">Token text (<c>Page 1 of 48</c>, <c>Page I of 48</c>, …).</param>
/// <param name="Edge">Page edge the stamp sits near.</param>
/// <param name="Alignment">Left/Center/Right within the chosen edge.</param>
/// <param name="MarginPt">Distance from the page edge, in points.</param>
public sealed record StampRule(
    string Content,
    StampEdge Edge,
    StampAlignment Alignment,
    double MarginPt)
{
    /// <summary>Body pages only, front matter only, or both.</summary>
    public StampScope AppliesTo { get; init; }

    /// <summary>Also stamp front-matter pages.</summary>
    public bool IncludeFrontMatter { get; init; }

    /// <summary>Font used for the stamp.</summary>
    public StampFont Font { get; init; }

    /// <summary>Font size in points.</summary>
    public double SizePt { get; init; } = 10;

    /// <summary>Bold weight.</summary>
    public bool Bold { get; init; }

    /// <summary>Background box behind the stamp.</summary>
    public bool Boxed { get; init; }

    /// <summary>What to do when a page's own content already covers the stamp's spot.</summary>
    public CoveringRule WhenCoveringContent { get; init; }
}
