namespace Lornetec.PDF.Tuner;

/// <summary>
/// Which optional tuning steps PdfTuner runs before conversion; both are off by default.
/// </summary>
public record TunerConfig
{
    public PageOrientationTuning OrientPages { get; init; } = PageOrientationTuning.None;

    public LineNumberTuning LineNumberTuning { get; init; } = LineNumberTuning.None;
}
