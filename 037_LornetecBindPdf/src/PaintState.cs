namespace Lornetec.Bind.Pdf;

// Track the state subset which Pdf.js considers a nuisance for hashing
// (see the QueueOptimizer's getOPIFromQueue). Transparency state is
// deliberately absent - not carried into the diff tooling.
internal sealed record PaintState(
    double LineWidth,
    int LineJoin,
    double MiterLimit,
    bool FillPattern,
    bool StrokePattern,
    bool SoftMask)
{
    /// <summary>
    /// Starting values are the PDF graphics-state defaults: line width 1, miter join (0), miter
    /// limit 10, with no patterns or soft mask.
    /// </summary>
    public static readonly PaintState Initial = new PaintState(1.0, 0, 10.0, false, false, false);
}
