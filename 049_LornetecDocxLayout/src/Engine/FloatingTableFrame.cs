using Lornetec.Docx.Layout.Model;

namespace Lornetec.Docx.Layout.Engine;

/// <summary>
/// A laid-out block <c>w:tblpPr</c> table awaiting painting. It owns its own cell content but is
/// emitted beside the main body column rather than between paragraph frames.
/// </summary>
/// <param name="Table">The table frame.</param>
/// <param name="Layer">Whether it is below or above an overlapping floating image.</param>
/// <param name="DocumentOrder">Source order among floating objects on the page.</param>
/// <param name="WrapBounds">The text-distance wrap exclusion applied by later body lines;
/// <see cref="LayoutRect.Empty"/> when the table does not wrap.</param>
public sealed record FloatingTableFrame(
    TableFrame Table,
    FloatingLayer Layer,
    int DocumentOrder,
    LayoutRect WrapBounds);
