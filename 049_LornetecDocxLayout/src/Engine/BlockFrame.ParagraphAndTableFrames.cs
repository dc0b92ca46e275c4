/*
 * Defines the paragraph and table kinds of block frame: immutable records that pair a laid-out
 * model with its bounds and the lines produced for it. Each public constructor gives the base the
 * model, the bounds and a flat line list, and also keeps the richer typed values in its own
 * properties. Private copy constructors back `with` expressions. They copy every extra property
 * and rebind Lines to a delegate that reads ParagraphLines or Rows.
 */
using System.Diagnostics.CodeAnalysis;
using Lornetec.Docx.Layout.Model;

namespace Lornetec.Docx.Layout.Engine;

public sealed record ParagraphFrame : BlockFrame
{
    /// <summary>
    /// Sets both fragment flags, so a paragraph built here counts as unsplit unless an initializer
    /// sets otherwise.
    /// </summary>
    public ParagraphFrame(
        ParagraphModel Paragraph,
        LayoutRect Bounds,
        IReadOnlyList<LineFrame> ParagraphLines)
        : base(Paragraph, Bounds, ParagraphLines)
    {
        this.Paragraph = Paragraph;
        this.ParagraphLines = ParagraphLines;
        this.IsFirstFragment = true;
        this.IsFinalFragment = true;
    }

    [SuppressMessage(
        "Sonar Code Smell",
        "S927:Rename 'Paragraph' to match the camel_case naming rule defined in the active EditorConfig files.",
        Justification = "The sealed polymorphic record hierarchy exposes BlockFrame.Block plus concrete block properties as one capture-style API. These backing properties intentionally match the constructor parameter names, and the repeated integration constructor is the public hierarchy surface.")]
    public ParagraphModel Paragraph { get; init; }
    public IReadOnlyList<LineFrame> ParagraphLines { get; init; }

    private ParagraphFrame(ParagraphFrame original)
        : base(original)
    {
        Paragraph = original.Paragraph;
        ParagraphLines = original.ParagraphLines;
        IsFirstFragment = original.IsFirstFragment;
        IsFinalFragment = original.IsFinalFragment;
        ShadingSpaceAfter = original.ShadingSpaceAfter;
        IsFinalBlockInStory = original.IsFinalBlockInStory;
        FlowBand = original.FlowBand;
        // The lambda reads ParagraphLines when it is invoked, not here. Init assignments from a
        // `with` expression run after this constructor, so a copy given new ParagraphLines yields
        // those lines rather than the original's.
        Lines = new LazyLineList(() => ParagraphLines);
    }

    public bool IsFirstFragment { get; init; }
    public bool IsFinalFragment { get; init; }
    public double ShadingSpaceAfter { get; init; }

    public bool IsFinalBlockInStory { get; init; }

    internal (double Top, double Height)? FlowBand { get; init; }

    public void Deconstruct(
        out ParagraphModel Paragraph,
        out LayoutRect Bounds,
        out IReadOnlyList<LineFrame> ParagraphLines)
    {
        Paragraph = this.Paragraph;
        Bounds = this.Bounds;
        ParagraphLines = this.ParagraphLines;
    }
}

public sealed record TableFrame : BlockFrame
{
    /// <summary>
    /// The base receives the flattened cell lines of Rows. FragmentIndex, the fragment flags,
    /// BorderInsets and GridShift keep their defaults unless an initializer sets them.
    /// </summary>
    public TableFrame(
        TableModel Table,
        LayoutRect Bounds,
        IReadOnlyList<double> ColumnWidths,
        IReadOnlyList<double> RowHeights,
        IReadOnlyList<RowFrame> Rows)
        : base(Table, Bounds, FlattenLines(Rows))
    {
        this.Table = Table;
        this.ColumnWidths = ColumnWidths;
        this.RowHeights = RowHeights;
        this.Rows = Rows;
    }

    [SuppressMessage(
        "Sonar Code Smell",
        "S927:Rename 'Table' to match the camel_case naming rule defined in the active EditorConfig files.",
        Justification = "The sealed polymorphic record hierarchy exposes BlockFrame.Block plus concrete block properties as one capture-style API. These backing properties intentionally match the constructor parameter names, and the repeated integration constructor is the public hierarchy surface.")]
    public TableModel Table { get; init; }
    public IReadOnlyList<double> ColumnWidths { get; init; }
    public IReadOnlyList<double> RowHeights { get; init; }
    public IReadOnlyList<RowFrame> Rows { get; init; }

    private TableFrame(TableFrame original)
        : base(original)
    {
        Table = original.Table;
        ColumnWidths = original.ColumnWidths;
        RowHeights = original.RowHeights;
        Rows = original.Rows;
        FragmentIndex = original.FragmentIndex;
        IsFirstFragment = original.IsFirstFragment;
        IsFinalFragment = original.IsFinalFragment;
        BorderInsets = original.BorderInsets;
        GridShift = original.GridShift;
        // This is the same deferred read as in ParagraphFrame, flattening whichever Rows the
        // finished copy holds.
        Lines = new LazyLineList(() => FlattenLines(Rows));
    }

    public int FragmentIndex { get; init; }
    public bool IsFirstFragment { get; init; }
    public bool IsFinalFragment { get; init; }
    public TableBorderInsets BorderInsets { get; init; }
    public double GridShift { get; init; }

    /// <summary>
    /// Yields the same five values the constructor takes, with Bounds read from the base.
    /// </summary>
    public void Deconstruct(
        out TableModel Table,
        out LayoutRect Bounds,
        out IReadOnlyList<double> ColumnWidths,
        out IReadOnlyList<double> RowHeights,
        out IReadOnlyList<RowFrame> Rows)
    {
        Table = this.Table;
        Bounds = this.Bounds;
        ColumnWidths = this.ColumnWidths;
        RowHeights = this.RowHeights;
        Rows = this.Rows;
    }

    /// <summary>
    /// Walks the rows in order, then each row's cells in order, then each cell's lines, and copies
    /// the result to an array. Two rows, the first with cells of 1 and 2 lines and the second with
    /// one cell of 3 lines, give 6 lines in that order. No rows gives an empty array.
    /// </summary>
    private static IReadOnlyList<LineFrame> FlattenLines(IReadOnlyList<RowFrame> rows)
    {
        return rows
            .SelectMany(row => row.Cells)
            .SelectMany(cell => cell.Lines)
            .ToArray();
    }
}

/// <summary>
/// Six insets: four for the outer edges of a table, plus one each for its inner horizontal and
/// inner vertical lines.
/// </summary>
public readonly record struct TableBorderInsets(
    double Top,
    double Left,
    double Bottom,
    double Right,
    double InsideHorizontal,
    double InsideVertical);
