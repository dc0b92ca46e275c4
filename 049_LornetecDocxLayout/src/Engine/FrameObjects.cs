/*
 * Records that hold one laid-out page: a body list of block frames, plus an optional header,
 * footer, footnote area, page border and background, and lists of floating objects, floating
 * tables, column separators, line numbers and revision change bars, each empty unless set.
 * AllBlocks puts the page's block frames into one reading-order sequence.
 */
using Lornetec.Docx.Layout.Model;

namespace Lornetec.Docx.Layout.Engine;

public sealed record PageFrame(int PageNumber, LayoutRect Bounds, IReadOnlyList<BlockFrame> Body)
{
    public IReadOnlyList<BlockFrame> Body { get; init; } = Body;

    public HeaderFrame? Header { get; init; }

    public FooterFrame? Footer { get; init; }

    public FootnoteAreaFrame? Footnotes { get; init; }

    public IReadOnlyList<FloatingObjectFrame> FloatingObjects { get; init; } = Array.Empty<FloatingObjectFrame>();

    public IReadOnlyList<FloatingTableFrame> FloatingTables { get; init; } = Array.Empty<FloatingTableFrame>();

    public IReadOnlyList<ColumnSeparator> ColumnSeparators { get; init; } = Array.Empty<ColumnSeparator>();

    public IReadOnlyList<LineNumberFrame> LineNumbers { get; init; } = Array.Empty<LineNumberFrame>();

    public PageBorderFrame? PageBorder { get; init; }

    public ColorRgb? Background { get; init; }

    public IReadOnlyList<RevisionChangeBar> RevisionChangeBars { get; init; } =
        Array.Empty<RevisionChangeBar>();

    /// <summary>
    /// Yields lazily: header, then body blocks in list order, then footnotes, then footer, skipping
    /// null parts; floating objects and tables are left out.
    /// </summary>
    public IEnumerable<BlockFrame> AllBlocks
    {
        get
        {
            if (Header is not null)
            {
                yield return Header;
            }

            foreach (BlockFrame block in Body)
            {
                yield return block;
            }

            if (Footnotes is not null)
            {
                yield return Footnotes;
            }

            if (Footer is not null)
            {
                yield return Footer;
            }
        }
    }
}

/// <summary>
/// Keeps separate Bounds and WrapBounds rectangles, with layer, relative height and document order
/// alongside.
/// </summary>
public sealed record FloatingObjectFrame(
    AnchoredObject Source, LayoutRect Bounds, LayoutRect WrapBounds,
    FloatingLayer Layer, uint RelativeHeight, int DocumentOrder)
{
    /// <summary>
    /// Defaults to the body story unless set at creation.
    /// </summary>
    public FloatingStory Story { get; init; } = FloatingStory.Body;

    public IReadOnlyList<BlockFrame> Children { get; init; } = Array.Empty<BlockFrame>();

    internal IReadOnlyList<GroupChildFrame> GroupChildren { get; init; } = Array.Empty<GroupChildFrame>();
}
