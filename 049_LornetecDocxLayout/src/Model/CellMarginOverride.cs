namespace Lornetec.Docx.Layout.Model;

/// <summary>A per-side partial override of <see cref="CellMargins"/> — a <see langword="null"/> side leaves the corresponding baseline value untouched.</summary>
public readonly record struct CellMarginOverride(double? Left, double? Top, double? Right, double? Bottom)
{
    /// <summary><see langword="true"/> when no side is overridden.</summary>
    public bool IsEmpty => Top is null && Left is null && Bottom is null && Right is null;

    /// <summary>Returns a new override that takes each side from <paramref name="over"/> when set there, and otherwise keeps this instance's value for that side.</summary>
    public CellMarginOverride Overlay(CellMarginOverride over) => new(over.Left ?? Left, over.Top ?? Top, over.Right ?? Right, over.Bottom ?? Bottom);

    /// <summary>Returns a fully-resolved <see cref="CellMargins"/>: every overridden side, and every <see langword="null"/> side falling back to the corresponding value of <paramref name="baseline"/>.</summary>
    public CellMargins Resolve(CellMargins baseline) => new(Left ?? baseline.Left, Top ?? baseline.Top, Right ?? baseline.Right, Bottom ?? baseline.Bottom);
}
