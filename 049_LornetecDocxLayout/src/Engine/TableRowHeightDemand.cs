using Lornetec.Docx.Layout.Model;

namespace Lornetec.Docx.Layout.Engine;

/// <summary>
/// The demand over one row's measured cells and the row-height arithmetic that
/// reduces it. The walk feeds this.
/// </summary>
internal sealed class TableRowHeightDemand
{
    private readonly TableRowProperties _row;
    private readonly TableFrameBuilder.RowLayoutEnv _env;
    private double _content;
    private double _margins;
    private double _laidOutBottom;
    private bool _sawDemand;
    private bool _hideMarkSuppressed;
    private bool _drawableDemand;

    public TableRowHeightDemand(TableRowProperties row, TableFrameBuilder.RowLayoutEnv env)
    {
        _row = row;
        _env = env;
    }

    /// <summary>Feeds one placeable cell's measurement.</summary>
    public void Charge(
        double cellHeight,
        double marginTop,
        double marginBottom,
        bool hideMarkSuppressed,
        bool drivesHeight)
    {
        // Set before the drivesHeight check, so a row of cells that never drive height still
        // counts as having demand.
        _sawDemand = true;
        if (!drivesHeight)
        {
            return;
        }
        // Each quantity takes its own maximum, so content, margins and bottom margin may come from
        // different cells.
        _content = Math.Max(_content, cellHeight);
        _margins = Math.Max(_margins, marginTop + marginBottom);
        _laidOutBottom = Math.Max(_laidOutBottom, marginBottom);
        if (hideMarkSuppressed)
        {
            _hideMarkSuppressed = true;
        }
        else
        {
            _drawableDemand = true;
        }
    }

    /// <summary>
    /// Resolves the row height: rotated cells are measured when no other cell
    /// drove the row, an otherwise empty row with a drawable mark falls back to
    /// 13.5pt, then the row-height rule and the requested minimum apply. Returns
    /// the resolved height, the content height before the row rule, and the
    /// height the row rule gives empty content.
    /// </summary>
    public (double Height, double Measured, double LaidOut) Resolve(
        double leadingBorderReserve,
        double requestedMinimum,
        IReadOnlyList<MeasuredCell> cells)
    {
        // Rotated cells are measured only when no driving cell produced content above the 1e-6
        // tolerance.
        if (_sawDemand && _content <= 1e-6)
        {
            foreach (var cell in cells)
            {
                if (cell.IsRotated && cell.Cell.Properties.VerticalMerge != VerticalMerge.Restart)
                {
                    double contentHeight;
                    using (_env.Scratch.PushCellContent())
                    {
                        // The 4000 width leaves the rotated content effectively unwrapped, and
                        // only the flowed height is kept.
                        contentHeight = _env.Flow.Flow(cell.Cell.Blocks, 0, 4000, 0, _env.DefaultTabStop, _env.Options, _env.Scratch).Item2;
                    }
                    _content = Math.Max(_content, contentHeight + cell.MarginTop + cell.MarginBottom);
                    _margins = Math.Max(_margins, cell.MarginTop + cell.MarginBottom);
                    _laidOutBottom = Math.Max(_laidOutBottom, cell.MarginBottom);
                }
            }
        }
        // Falls back only when some mark would be drawn; a row whose only demand is hidden marks
        // keeps zero content.
        if (_sawDemand && _content <= 1e-6 && (!_hideMarkSuppressed || _drawableDemand))
        {
            _content = 13.5;
        }
        var measured = _content;
        // The rule applied to zero content gives the floor an empty row would get under the same
        // margins and borders.
        var fontFloor = TableRowHeightMetrics.ApplyRowHeight(
            _row, 0, _margins, _laidOutBottom, leadingBorderReserve);
        _content = TableRowHeightMetrics.ApplyRowHeight(
            _row, _content, _margins, _laidOutBottom, leadingBorderReserve);
        // An exact row height never grows to the requested minimum.
        if (requestedMinimum > _content && _row.HeightRule != TableRowHeightRule.Exact)
        {
            _content = requestedMinimum;
        }
        return (_content, measured, fontFloor);
    }
}
