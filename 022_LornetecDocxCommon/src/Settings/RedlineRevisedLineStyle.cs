using System;
using System.Drawing;

namespace Lornetec.Docx.Common.Settings;

/// <summary>
/// Microsoft Word revised lines are when a bar is placed in the margin of a page, indicating that there has been a
/// change in the lines next to it.
/// </summary>
[Serializable]
public sealed record RedlineRevisedLineStyle
{
    /// <summary>
    /// Shared by the property initialiser and From so that a null lineColor and an omitted
    /// LineColor give the same grey.
    /// </summary>
    private static readonly Color DefaultLineColor = Color.Gray;

    /// <summary>
    /// The mark to place next to a revised line.
    /// </summary>
    public required WordMarkupRevisedLineMark Mark { get; init; }

    /// <summary>
    /// The color of the line to use for the revised line.
    /// </summary>
    public Color LineColor { get; init; } = DefaultLineColor;

    /// <summary>
    /// Creates a <see cref="RedlineRevisedLineStyle"/> with the specified <see cref="Mark"/> and
    /// <see cref="LineColor"/>.
    /// </summary>
    /// <param name="mark">The revised line mark.</param>
    /// <param name="lineColor">The color for the line.</param>
    public static RedlineRevisedLineStyle From(WordMarkupRevisedLineMark mark, Color? lineColor = null)
    {
        // Passing null for lineColor falls back to DefaultLineColor rather than storing an empty
        // Color.
        return new RedlineRevisedLineStyle
        {
            Mark = mark,
            LineColor = lineColor ?? DefaultLineColor,
        };
    }
}
