/*
 * Turns a border style and a width in points into dash data in two forms, raw float intervals and
 * a Skia path effect, each of which is null when no dash shape applies. Every public and internal
 * entry point comes in a pair, one with a PageDeviceGrid and one without, and the quantised unit
 * has the same pair. The private interval lookup is keyed on the style alone, with no width or
 * grid.
 */
namespace Lornetec.Docx.Rendering.Painting;

using Lornetec.Docx.Layout.Model;
using SkiaSharp;

/// <summary>
/// Maps border styles to one dash shape each. Unknown or absent widths
/// yield no shape.
/// </summary>
internal static class BorderDashPattern
{
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    internal static double QuantisedUnit(double widthPoints)
        => 0;

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    internal static double QuantisedUnit(double widthPoints, PageDeviceGrid grid)
        => 0;

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private static float[]? IntervalUnits(TableBorderStyle style)
        => null;

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public static SKPathEffect? TryCreate(TableBorderStyle style, double widthPoints)
        => null;

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public static SKPathEffect? TryCreate(
        TableBorderStyle style, double widthPoints, PageDeviceGrid grid)
        => null;

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    internal static float[]? Intervals(
        TableBorderStyle style, double widthPoints)
        => null;

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    internal static float[]? Intervals(
        TableBorderStyle style, double widthPoints, PageDeviceGrid grid)
        => null;
}
