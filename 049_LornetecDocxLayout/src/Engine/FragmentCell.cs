using Lornetec.Docx.Layout.Model;

namespace Lornetec.Docx.Layout.Engine;

/// <summary>
/// One fragmented cell frozen for placement. <see cref="Start"/> and <see cref="End"/> delimit its
/// fragment within the table chunk, <see cref="ContentHeight"/> is that fragment's measured content
/// height, and <see cref="CellHeight"/> the cell's own box height before any row height rule applies.
/// The bounds land once the row height settles, through <see cref="Place"/>.
/// </summary>
internal readonly record struct FragmentCell(
    int Start,
    int End,
    double CellX,
    double CellWidth,
    double CellHeight,
    double ContentHeight,
    TableCell Cell,
    IReadOnlyList<BlockFrame> Frames,
    CellFragmenter Fragmenter)
{
    /// <summary>
    /// The cell's resolved box, set only for a cell that draws along a rotated reading flow.
    /// </summary>
    public TableCellBoxResolver.CellBox? Rotated { get; init; }

    /// <summary>
    /// What this row's non-rotated cells demand, in one pass: the row height (the tallest cell box),
    /// the tallest content height, whether every cell is exhausted, and whether some unexhausted cell
    /// made no progress at all.
    /// </summary>
    public static (double Maximum, double ContentFloor, bool Resolved, bool Deadlocked) Extent(
        IReadOnlyList<FragmentCell> placed)
    {
        double maximum = 0;
        double contentFloor = 0;
        bool resolved = true;
        bool deadlocked = false;
        foreach (FragmentCell cell in placed)
        {
            // Rotated cells are skipped, so they neither set the row height nor keep the row from
            // resolving; their content is built later, in Place.
            if (cell.Rotated is not null)
                continue;
            maximum = Math.Max(maximum, cell.CellHeight);
            contentFloor = Math.Max(contentFloor, cell.ContentHeight);
            if (!cell.Fragmenter.Exhausted)
            {
                resolved = false;
                // An unexhausted cell whose fragment holds no content (0.01 or less) made no
                // progress, so another pass at this height would produce the same empty fragment.
                if (cell.ContentHeight <= 0.01)
                    deadlocked = true;
            }
        }
        // On an empty list, or one holding only rotated cells, this gives zero height and zero
        // floor and counts as resolved, not deadlocked.
        return (maximum, contentFloor, resolved, deadlocked);
    }

    /// <summary>
    /// Stamps this cell's frozen fragment into its settled bounds: a normal cell keeps its built
    /// frames, a rotated one is re-built along its reading flow and stamped with its rotation.
    /// </summary>
    public CellFrame Place(int rowIndex, in LayoutRect bounds, bool forceFirst, in TableFrameBuilder.RowLayoutEnv env)
    {
        // Non-rotated cells were already fragmented at the settled width, so their frames are
        // reused untouched.
        if (Rotated is not { } box)
            return new CellFrame(rowIndex, Start, End, bounds, Cell, Frames);

        TableCellTextDirection direction = Cell.Properties.TextDirection;
        (double flowX, double flowWidth, double flowHeight) =
            TableCellTextFlow.LocalFrame(direction, bounds, box.ContentX, box.ContentWidth,
                box.Margins.Top, box.Margins.Bottom);
        IReadOnlyList<BlockFrame> built;
        // Content is built inside a cell-content scope so the context treats it as nested cell
        // content, matching how the cell was measured.
        using (LayoutContext.CellContentScope scope = env.Ctx.PushCellContent())
        {
            (built, _, _) = Fragmenter.Advance(
                flowX, flowHeight, flowWidth, double.PositiveInfinity, forceFirst, env.Reserver, env.Ctx);
        }
        TableCellVerticalAlignment alignment = Cell.Properties.VerticalAlignment;
        // The offset comes from the rotated stack's extent across the flow width, aligned inside
        // the content width, because rotation swaps which axis the vertical alignment acts on.
        double offset = TableCellTextFlow.StackOffset(
            alignment, box.ContentWidth, TableCellTextFlow.StackExtent(built, flowWidth));
        LineRotation rotation = TableCellTextFlow.Rotation(direction, flowX, flowWidth, offset);
        IReadOnlyList<BlockFrame> drawn = TableCellTextFlow.Stamp(built, bounds, rotation);
        // Rotated cells carry their own content box so later passes use the resolved box and not
        // values derived from the bounds.
        return new CellFrame(rowIndex, Start, End, bounds, Cell, drawn)
        {
            ContentX = box.ContentX,
            ContentWidth = box.ContentWidth,
        };
    }
}
