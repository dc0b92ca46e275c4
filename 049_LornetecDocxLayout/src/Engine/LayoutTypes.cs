/*
 * Holds the immutable per-line layout result: a line's bounds, baseline and text runs, plus
 * optional inline objects, fills, rules, clipping and rotation set through init-only properties
 * that default to empty lists or null.
 */
using System;
using System.Collections.Generic;

namespace Lornetec.Docx.Layout.Engine;

/// <summary>
/// Record equality compares Runs and the other list properties by reference, not by their contents.
/// </summary>
public sealed record LineFrame(
    int LineIndex,
    Lornetec.Docx.Layout.Model.LayoutRect Bounds,
    double Baseline,
    IReadOnlyList<RunFrame> Runs)
{
    internal bool IsWhitespaceOnlySpacer { get; init; }

    internal bool HasExactLineBox { get; init; }

    /// <summary>
    /// Collections default to empty arrays, so readers can enumerate them without null checks.
    /// </summary>
    internal IReadOnlyList<ImageFrame> Images { get; init; } = Array.Empty<ImageFrame>();

    internal IReadOnlyList<InlineTextBoxFrame> TextBoxes { get; init; } = Array.Empty<InlineTextBoxFrame>();

    internal IReadOnlyList<InlineShapeFrame> Shapes { get; init; } = Array.Empty<InlineShapeFrame>();

    internal IReadOnlyList<MathZoneFrame> MathZones { get; init; } = Array.Empty<MathZoneFrame>();

    internal IReadOnlyList<LeaderFill> LeaderFills { get; init; } = Array.Empty<LeaderFill>();

    internal IReadOnlyList<TabDecorationFill> TabDecorations { get; init; } = Array.Empty<TabDecorationFill>();

    internal IReadOnlyList<double> BarRules { get; init; } = Array.Empty<double>();

    internal NoteSeparatorRule? NoteSeparator { get; init; }

    internal Lornetec.Docx.Layout.Model.LayoutRect? ClipBounds { get; init; }

    internal LineRotation? Rotation { get; init; }
}

internal readonly record struct LineRotation(double Degrees, double PivotX, double PivotY);

internal sealed record NoteSeparatorRule(double X, double Y, double WidthPoints, double ThicknessPoints);
