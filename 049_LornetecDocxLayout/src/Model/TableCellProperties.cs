namespace Lornetec.Docx.Layout.Model;

/// <summary>
/// Merge state for a single cell in the table grid.
/// </summary>
public enum VerticalMerge
{
    /// <summary>Cell is not part of a vertical merge.</summary>
    None,

    /// <summary>Top cell in a vertically merged group.</summary>
    Restart,

    /// <summary>A cell continuing below the top of a vertical merge.</summary>
    Continue,
}

/// <summary>
/// Horizontal merge behavior for a logical cell in a row.
/// </summary>
public enum HorizontalMerge
{
    /// <summary>Cell is not horizontally merged with neighbors.</summary>
    None,

    /// <summary>First cell in a horizontally merged continuation group.</summary>
    Restart,

    /// <summary>Continuation cell merged with the preceding cell.</summary>
    Continue,
}

/// <summary>
/// Vertical alignment of content inside a table cell.
/// </summary>
public enum TableCellVerticalAlignment
{
    /// <summary>
    /// Content sits at the top of the cell; this is also the value TableCellProperties uses when no
    /// alignment is given.
    /// </summary>
    Top,
    Center,
    Bottom,
}

/// <summary>
/// Visual direction and rotation of text within a table cell.
/// Values follow Word's <c>textDirection</c> cell enum.
/// </summary>
public enum TableCellTextDirection
{
    /// <summary>Inherit from style chain.</summary>
    Unset,

    /// <summary>
    /// Word's horizontal text direction. It is distinct from Unset, which means no direction was
    /// given and the style chain decides.
    /// </summary>
    LeftToRightTopToBottom,
    /// <summary>
    /// Text is rotated 90 degrees clockwise. Lines stack from right to left.
    /// </summary>
    TopToBottomRightToLeft,
    /// <summary>
    /// Text is rotated 90 degrees counter-clockwise. Lines stack from left to right.
    /// </summary>
    BottomToTopLeftToRight,
    /// <summary>
    /// Lines run top to bottom and stack from left to right. Only Unset inherits, so every member
    /// from here down is an explicit value.
    /// </summary>
    TopToBottomLeftToRight,
    /// <summary>
    /// Text runs left to right and lines stack from the bottom upward. Reordering these members
    /// changes their numeric values, so any code that stores or compares those numbers would break.
    /// </summary>
    LeftToRightBottomToTop,
    /// <summary>A direction the parser does not lay out; the cell is laid out left-to-right.</summary>
    Other,
}

/// <summary>
/// Per-cell typographic defaults that may apply to paragraphs in the cell
/// when paragraph-level properties are unset. From <c>w:tcPr/w:textDirection</c>,
/// <c>w:tcPr/w:hideMark</c>, etc.
/// </summary>
public sealed record TableCellProperties
{
    /// <summary>Default instance with all fields unset.</summary>
    public static TableCellProperties Default { get; } = new();

    /// <summary>
    /// Number of grid columns this cell logically spans at the row level.
    /// Values <c>>= 2</c> indicate horizontal merge (continuation cells are
    /// omitted from the document). Values <c>0</c> or <c>1</c> mean no span.
    /// </summary>
    public int GridSpan { get; init; } = 1;

    /// <summary>Vertical merge marker.</summary>
    public VerticalMerge VerticalMerge { get; init; } = VerticalMerge.None;

    /// <summary>Horizontal merge marker for cell-level <c>hMerge</c> usage.</summary>
    public HorizontalMerge HorizontalMerge { get; init; } = HorizontalMerge.None;

    /// <summary>Vertical content alignment. Defaults to <see cref="TableCellVerticalAlignment.Top"/>.</summary>
    public TableCellVerticalAlignment VerticalAlignment { get; init; } = TableCellVerticalAlignment.Top;

    /// <summary>Cell preferred width from resolved metrics, if present.</summary>
    public TableWidthValue? PreferredWidth { get; init; }

    /// <summary>Shading fill color (hex) for this cell.</summary>
    public string? ShadingFillHex { get; init; }

    /// <summary>Per-side borders specified for this cell.</summary>
    public TableCellBorders? CellBorders { get; init; }

    /// <summary>Per-cell <c>w:tblCellMar</c> override for this cell.</summary>
    public CellMarginOverride Margins { get; init; }

    /// <summary><c>w:hideMark</c>. Word suppresses this cell's EOL paragraph mark.</summary>
    public bool HideMark { get; init; }

    /// <summary>
    /// Whether this cell is the surviving representative of a tracked row
    /// deletion. Word/Google Docs puts <c>w:del</c> in <c>w:tcPr/w:cellDel</c>
    /// rather than in <c>w:trPr/w:del</c>, so the row-level flag misses
    /// cell-only deletions. The layout uses whichever of the two is set.
    /// </summary>
    public bool Deleted { get; init; }

    /// <summary>Text direction/rotation. From <c>w:tcPr/w:textDirection</c>.</summary>
    public TableCellTextDirection TextDirection { get; init; } = TableCellTextDirection.Unset;
}
