using System;
using System.Drawing;

namespace Lornetec.Docx.Common.Settings;

/// <summary>
/// Altering the highlighting of a redline. This is primarily intended to mark changes in the highlighting of text.
/// </summary>
[Serializable]
public sealed record RedlineHighlightStyle
{
    /// <summary>
    /// A color that is semantically the same as being empty.
    /// </summary>
    public static readonly Color EmptySubstituteColor = Color.White;

    /// <summary>
    /// The color to highlight the shape of the redline. Microsoft Word does not distinguish between colors being
    /// unset and being set to a certain value that has the same color.
    /// </summary>
    public required Color HighlightColor { get; init; }

    /// <summary>
    /// Creates a <see cref="RedlineHighlightStyle"/> from a <see cref="TableCellColorPalette"/>.
    /// </summary>
    /// <param name="paletteColour">The colour to use for the highlight.</param>
    public static RedlineHighlightStyle From(TableCellColorPalette paletteColour)
    {
        // The palette entry is turned into a concrete colour here, so the record stores only the
        // Color and not which palette value it came from.
        return new RedlineHighlightStyle
        {
            HighlightColor = paletteColour.ToHighlightColor(),
        };
    }
}
