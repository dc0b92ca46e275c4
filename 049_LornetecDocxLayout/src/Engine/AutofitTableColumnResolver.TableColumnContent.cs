namespace Lornetec.Docx.Layout.Engine;

/// <summary>
/// Minimum and maximum intrinsic content width of a block or cell.
/// </summary>
internal readonly record struct IntrinsicWidth(double Min, double Max);

/// <summary>
/// Raw per-grid-column minimum and maximum content widths of a table, plus
/// the spanning cells that carry no preferred width.
/// </summary>
internal readonly record struct RawColumnContent(double[] Min, double[] Max)
{
    /// <summary>
    /// The default is an empty array rather than null, so callers can read Count without a null
    /// check.
    /// </summary>
    public IReadOnlyList<SpanningCellIntrinsic> UnpreferredSpans { get; init; } = Array.Empty<SpanningCellIntrinsic>();
}
