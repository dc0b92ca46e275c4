using Lornetec.Docx.Layout.Model;

namespace Lornetec.Docx.Layout.Engine;

/// <summary>
/// Everything FloatResolver stops extracting from the anchor paragraph's layout state: the anchor
/// line, the marker column, the draw-time paragraph top, and the cell this anchor laid out in. Carried
/// whole so a vertical content shift (hyphenation break alignment) can translate all of it together.
/// </summary>
internal readonly record struct AnchorPlacement(
    AnchoredObject Object,
    LayoutRect AnchorLine,
    double MarkerX,
    double ParagraphTop,
    double ParagraphBoxTop)
{
    /// <summary>
    /// The cell the paragraph laid out inside, or <see langword="null"/> for a body-level anchor —
    /// preserving the layout-in-cell vs column-resolution X frame decision.
    /// </summary>
    public CellContainerFrames? Container { get; init; }

    /// <summary>
    /// Null for a body-level anchor, so callers fall back to the column origin via the
    /// null-coalescing operator.
    /// </summary>
    public double? ContainerX => Container?.Content.X;

    public double? ContainerWidth => Container?.Content.Width;

    /// <summary>
    /// The first container recorded wins; later calls return this placement unchanged rather than
    /// replacing the cell.
    /// </summary>
    public AnchorPlacement WithContainer(in CellContainerFrames frames) =>
        Container is null ? this with { Container = frames } : this;

    /// <summary>Every held Y moved by one shared delta (baseline alignment).</summary>
    public AnchorPlacement Translated(double dy) => this with
    {
        AnchorLine = AnchorLine with { Y = AnchorLine.Y + dy },
        ParagraphTop = ParagraphTop + dy,
        ParagraphBoxTop = ParagraphBoxTop + dy,
        Container = Container?.Translated(dy),
    };
}

internal readonly record struct CellContainerFrames(LayoutRect Content, LayoutRect Cell)
{
    /// <summary>
    /// Both rectangles start with zero height at the shared row top y; only the X extents differ
    /// between cell and content.
    /// </summary>
    public static CellContainerFrames InFlow(double cellX, double cellWidth, double contentX, double contentWidth, double contentTop) =>
        new(Content: new LayoutRect(contentX, contentTop, contentWidth, 0),
            Cell: new LayoutRect(cellX, contentTop, cellWidth, 0));

    /// <summary>
    /// Only Y moves; X and widths stay fixed so a vertical shift never changes the horizontal
    /// frame.
    /// </summary>
    public CellContainerFrames Translated(double dy) =>
        this with
        {
            Content = Content with { Y = Content.Y + dy },
            Cell = Cell with { Y = Cell.Y + dy },
        };
}
