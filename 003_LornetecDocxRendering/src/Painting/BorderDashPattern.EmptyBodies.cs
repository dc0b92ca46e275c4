/*
 * Maps a table border style and stroke width, optionally with a page device grid, to Skia dash
 * data: a quantised unit length, an interval array and a path effect built from them. As written,
 * every overload returns zero or null, so a caller that applies the result gets no dash effect and
 * no intervals.
 */
using System.Runtime.CompilerServices;
using Lornetec.Docx.Layout.Model;
using Lornetec.Docx.Rendering.Fonts;
using SkiaSharp;

namespace Lornetec.Docx.Rendering.Painting;

/// <summary>
/// Explicit dash/dot Skia path effects for dotted and dashed table borders.
/// </summary>
internal static class BorderDashPattern
{
    /// <summary>
    /// Returns 0 for any width, and so does the overload that also takes a grid.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static double QuantisedUnit(double widthPoints) => 0;

    /// <summary>Device-aware variant.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static double QuantisedUnit(double widthPoints, PageDeviceGrid? grid) => 0;

    [MethodImpl(MethodImplOptions.NoInlining)]
    private static float[]? IntervalUnits(TableBorderStyle style) => null;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static SKPathEffect? TryCreate(TableBorderStyle style, double widthPoints) => null;

    /// <summary>Device-aware variant.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static SKPathEffect? TryCreate(TableBorderStyle style, double widthPoints, PageDeviceGrid? grid) => null;

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static float[]? Intervals(TableBorderStyle style, double widthPoints) => null;

    /// <summary>Device-aware variant.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static float[]? Intervals(TableBorderStyle style, double widthPoints, PageDeviceGrid? grid) => null;
}
