using System;

namespace Lornetec.Docx.Layout.Model;

/// <summary>An OOXML width/indent value: <c>dxa</c> (twentieths of a point), <c>pct</c> (fiftieths of a percent), or <c>auto</c>.</summary>
public readonly record struct TableWidthValue(TableWidthType Type, double Value)
{
    /// <summary>An <c>auto</c> width.</summary>
    public static TableWidthValue Auto { get; } = new(TableWidthType.Auto, 0);

    /// <summary>A <c>dxa</c> width of <paramref name="points"/> printer's points.</summary>
    public static TableWidthValue Points(double points) => new(TableWidthType.Dxa, points);

    /// <summary>A <c>pct</c> width of <paramref name="percent"/> percent.</summary>
    public static TableWidthValue Percent(double percent) => new(TableWidthType.Pct, percent);
}
