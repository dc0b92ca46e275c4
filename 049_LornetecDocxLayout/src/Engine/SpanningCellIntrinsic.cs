namespace Lornetec.Docx.Layout.Engine;

/// <summary>
/// Intrinsic width of a cell that spans more than one column, recorded by
/// <see cref="ItemLayoutService"/> during intrinsic-width measurement and later redistributed
/// over the spanned columns it merges. Carried per <see cref="TableIntrinsic"/> because the
/// measurement cache deduplicates on row signature — rows with the same cell content produce
/// one <see cref="TableIntrinsic"/> and many table rows refer to it, so the spans
/// travel with the content rather than being scattered on the per-row controller.
/// </summary>
/// <param name="Start">First spanned column index.</param>
/// <param name="End">Last spanned column index (inclusive).</param>
/// <param name="Width">The cell's intrinsic width range across the spanned columns.</param>
internal sealed record SpanningCellIntrinsic(int Start, int End, IntrinsicWidth Width)
{
    /// <summary>
    /// True when the cell declared its own <c>w:tcW</c>; the line-break-inflation pass uses the
    /// flag to skip gridBefore/gridAfter alignment spans (title block, numbering margin), whose
    /// preferred widths are smaller than any real text line they would otherwise inflate against.
    /// </summary>
    public bool HasPreferredWidth { get; init; }
}
