using DocumentFormat.OpenXml.Wordprocessing;
using Lornetec.Docx.Layout.Model;

namespace Lornetec.Docx.Layout.Engine;

/// <summary>
/// A raised row's un-recorded vertical margins. While <b>laying out</b> the row the
/// cell margins handed to <see cref="TableFrameBuilder"/> exclude <paramref name="Top"/> and
/// <paramref name="Bottom"/>: the margin reserve is decided per page by the <i>measured</i> height.
/// The later <i>raised measure</i> recomputes the reserve and slices cell background with the
/// <b>same</b> horizontal margins but each cell's vertical margin at least this. Top applies only
/// to the row's first line, Bottom only to its last. The zero value is the no-op margins for the
/// non-table laid-out paths.
/// </summary>
internal readonly record struct TableRowVerticalMargins(double Top, double Bottom)
{
    /// <summary>Margins with zero within-cell gaps.</summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public CellMargins Apply(in CellMargins cell) => default;

    /// <summary>Cells inherit a taller row margin.</summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public CellMargins ApplyAtLeast(in CellMargins cell) => default;

    /// <summary>
    /// Computes the un-recorded vertical margins for one row from the table's column geometry and
    /// its table-level cell margins.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public static TableRowVerticalMargins Resolve(TableModel table, int rowIndex,
                                                  in TableFrameBuilder.ColumnGeometry geometry,
                                                  in CellMargins tableMargins) => default;
}
