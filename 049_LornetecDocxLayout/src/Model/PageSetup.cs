namespace Lornetec.Docx.Layout.Model;

/// <summary>
/// A section's page geometry: physical page size and margins in points,
/// plus the section-level settings the paginator needs.
/// </summary>
public sealed record PageSetup(
    double Width,
    double Height,
    double MarginLeft,
    double MarginTop,
    double MarginRight,
    double MarginBottom)
{
    /// <summary>
    /// Distance from the physical page top edge to the header. The default of 36 points is half an
    /// inch.
    /// </summary>
    public double HeaderDistance { get; init; } = 36;

    /// <summary>
    /// Distance from the physical page bottom edge to the footer — the footer
    /// equivalent of <see cref="HeaderDistance"/>.
    /// </summary>
    public double FooterDistance { get; init; } = 36;

    /// <summary>
    /// Extra binding-edge gutter reservation.
    /// </summary>
    public double GutterPoints { get; init; } = 0;

    /// <summary>
    /// Defaults to one column.
    /// </summary>
    public ColumnLayout Columns { get; init; } = ColumnLayout.Single;

    /// <summary>
    /// Defaults to no document grid.
    /// </summary>
    public DocGrid DocGrid { get; init; } = DocGrid.None;

    /// <summary>
    /// Defaults to a single footnote column, independent of the body's Columns setting.
    /// </summary>
    public int FootnoteColumnCount { get; init; } = 1;

    /// <summary>
    /// Has no initializer, so it starts as the type's default value.
    /// </summary>
    public PageBorders PageBorders { get; init; }

    public LineNumbering LineNumbering { get; init; } = LineNumbering.None;

    public PageNumbering PageNumbering { get; init; } = PageNumbering.None;

    public bool Bidi { get; init; }

    public PageVerticalAlignment VerticalAlignment { get; init; }

    /// <summary>
    /// US Letter (8.5in × 11in) with 1in margins.
    /// </summary>
    public static PageSetup Letter { get; } = new(612, 792, 72, 72, 72, 72);

    /// <summary>
    /// ISO A4 (210mm × 297mm) with 1in margins.
    /// </summary>
    public static PageSetup DefaultPage { get; } = new(595.3, 841.9, 72, 72, 72, 72);
}
