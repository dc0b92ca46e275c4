using Lornetec.Docx.Layout.Model;

namespace Lornetec.Docx.Layout.Engine;

/// <summary>
/// Places a table row's measured cells at the row's content-height Y, the paint half of
/// the measure / commit protocol in <see cref="TableFrameBuilder"/>: vertical
/// alignment, the rotated-cell re-flow, anchor translation, and the exact-row clip.
/// </summary>
internal sealed class TableRowPlacement
{
    private readonly TableModel _table;
    private readonly int _rowIndex;
    private readonly double _rowY;
    private readonly double _resolvedRowHeight;
    private readonly List<AnchorPlacement> _anchors;
    private readonly TableFrameBuilder.RowLayoutEnv _env;
    private readonly bool _exactRow;

    public TableRowPlacement(
        TableModel table,
        int rowIndex,
        double rowY,
        double resolvedRowHeight,
        List<AnchorPlacement> anchors,
        TableFrameBuilder.RowLayoutEnv env)
    {
        _table = table;
        _rowIndex = rowIndex;
        _rowY = rowY;
        _anchors = anchors;
        _env = env;
        _resolvedRowHeight = resolvedRowHeight;
        // All cells of a row share its height rule, so the flag is read once per row.
        _exactRow =
            _table.Rows[_rowIndex].Properties.HeightRule
            == TableRowHeightRule.Exact;
    }

    public CellFrame Place(in MeasuredCell p)
    {
        // Rotated cells return here, so they skip the alignment offset, the anchor collection and
        // the exact-row clip below.
        if (p.IsRotated)
        {
            // Vertical-text cell: re-flow rotated instead of horizontally aligned,
            // sized to the full cell box of the row.
            return TableFrameBuilder.FlowRotatedCell(
                p.Cell, _rowIndex, p.Start, p.End,
                new LayoutRect(p.CellX, _rowY, p.CellWidth, _resolvedRowHeight),
                p.ContentX, p.ContentWidth, p.MarginTop, p.MarginBottom,
                _env.Flow, _env.Ctx, _env.DefaultTabStop, _env.Options);
        }

        // Vertical alignment within the row: a centred or bottom-aligned cell whose
        // content sits above its aligned position is re-flowed lower by the residual
        // offset. A vMerge="restart" cell is aligned later, across its whole merged span.
        double factor = TableVerticalMerge.VerticalAlignFactor(p.Cell.Properties.VerticalAlignment);
        double standaloneContentTop = _rowY + p.MarginTop;
        double standaloneContentHeight =
            _resolvedRowHeight - p.MarginTop - p.MarginBottom;
        (double minTop, double maxBottom) =
            p.FloatEnvelope(standaloneContentTop);
        // For example, top 100, height 50, maxBottom 20, minTop 100 and factor 0.5 give 100 + 15 -
        // 100 = 15. Top alignment (factor 0) and restart cells always get 0, and a negative result
        // is clamped to 0.
        double residualOffset = factor > 0
            && p.Cell.Properties.VerticalMerge
            != Lornetec.Docx.Layout.Model.VerticalMerge.Restart
            ? Math.Max(
                0.0,
                standaloneContentTop
                + factor * (standaloneContentHeight - maxBottom)
                - minTop)
            : 0;

        IReadOnlyList<BlockFrame> childFrames = p.ChildFrames;
        // The cell is re-flowed at the lowered top rather than having its frames translated. The
        // using scopes keep the pushed float frames and cell-content state active only for this
        // flow.
        if (residualOffset > 0)
        {
            using var floatScope = _env.Scratch.PushCellFloatFrames(CellContainerFrames.InFlow(
                cellX: p.CellX,
                cellWidth: p.CellWidth,
                contentX: p.ContentX,
                contentWidth: p.ContentWidth,
                contentTop: p.ContentTop + residualOffset));
            using var cellScope = _env.Scratch.PushCellContent();
            childFrames = _env.Flow.Flow(
                p.Cell.Blocks, p.ContentX, p.ContentWidth,
                p.ContentTop + residualOffset, _env.DefaultTabStop, _env.Options,
                _env.Scratch).Frames;
        }

        // The cell box always covers the full resolved row height, whatever the content height.
        var cellBox = new LayoutRect(p.CellX, _rowY, p.CellWidth, _resolvedRowHeight);
        var childContainer = new CellContainerFrames(
            new LayoutRect(
                p.ContentX,
                standaloneContentTop,
                p.ContentWidth,
                standaloneContentHeight),
            cellBox);
        // Anchors move by the same residual offset as the re-flowed content. They are tied to the
        // margin-inset content box, with the full cell box as the outer bounds.
        foreach (var anchor in p.Anchors)
        {
            _anchors.Add((residualOffset > 0
                    ? anchor.Translated(residualOffset)
                    : anchor)
                .WithContainer(childContainer));
        }

        // A cell whose content ink exceeds a hRule="exact" row's fixed height is clipped
        // to the cell box, so it neither paints over the text of the row below nor grows
        // the row. Only an Exact-height row clips: an "atLeast" row grows to content.
        // A vMerge="restart" cell is clipped against its merged span instead.
        if (_exactRow
            && p.Cell.Properties.VerticalMerge != VerticalMerge.Restart
            && TableExactRowClip.Overflows(
                childFrames, cellBox))
        {
            // This runs only after Overflows has confirmed ink past the cell box. The diagnostic
            // is added once, not once per clipped cell.
            childFrames = TableExactRowClip.Stamp(childFrames, cellBox);
            _env.Ctx.AddDiagnosticOnce(new Model.Diagnostic(
                "table-exact-row-content-clipped",
                Model.DiagnosticSeverity.Info,
                $"A w:trHeight hRule=\"exact\" row (row {_rowIndex}) flows more content than its {_resolvedRowHeight:0.##}pt "
                + "cell box holds; the overflow is clipped to the cell rectangle rather than growing the row or "
                + "spilling onto the rows below, matching Word's \"Exactly\" row height.",
                _table.SourcePath));
        }

        // MergeContentHeight is passed on so TableVerticalMerge can align a restart cell across
        // its whole span.
        return new CellFrame(
            _rowIndex, p.Start, p.End, cellBox, p.Cell, childFrames)
        {
            MergeContentHeight = p.MergeContentHeight,
            ContentX = p.ContentX,
            ContentWidth = p.ContentWidth,
        };
    }
}
