using System;
using System.Drawing;

namespace Lornetec.Docx.Common.Settings;

/// <summary>
/// Styling to be used for revisions to text.
/// </summary>
[Serializable]
public sealed record RedlineTextStyle
{
    /// <summary>
    /// Whether to apply bold or italics for redlined text.
    /// </summary>
    public required TextEmphasis Emphasis { get; init; }

    /// <summary>
    /// Whether to underline for redlined text, and which underline style to use.
    /// </summary>
    public required UnderlineStyle Underline { get; init; }

    /// <summary>
    /// Whether to strike-through for redlined text, and which strikethrough style to use.
    /// </summary>
    public required StrikethroughStyle Strikethrough { get; init; }

    /// <summary>
    /// Whether to apply highlight colour to redlined text. By default unset.
    /// </summary>
    public Color? HighlightColour { get; init; }

    /// <summary>
    /// Whether to change the text color for redlined text. By default unset.
    /// </summary>
    public Color? TextColor { get; init; }

    /// <summary>
    /// Creates a <see cref="RedlineTextStyle"/>, deriving the <see cref="Emphasis"/>,
    /// <see cref="Underline"/>, <see cref="Strikethrough"/>, and <see cref="TextColor"/> from the provided
    /// <see cref="SimpleTextDecoration"/> and <see cref="TextColorPalette"/>.
    /// </summary>
    /// <param name="paletteColor">The colour to use for text.</param>
    /// <param name="textDecoration">The text decorations to use for text.</param>
    public static RedlineTextStyle From(TextColorPalette paletteColor, SimpleTextDecoration textDecoration)
    {
        // HighlightColour is left unset here, so a style built from a palette and a decoration
        // never carries a highlight; only the text colour comes from the palette.
        return new RedlineTextStyle
        {
            TextColor = paletteColor.ToColor(),
            Emphasis = GetEmphasis(textDecoration),
            Underline = GetUnderlineStyle(textDecoration),
            Strikethrough = GetStrikethroughStyle(textDecoration),
        };
    }

    private static TextEmphasis GetEmphasis(SimpleTextDecoration decoration)
    {
        // A single decoration maps to at most one emphasis; anything other than Bold or Italic,
        // including the underline and strikethrough values, yields None.
        return decoration switch
        {
            SimpleTextDecoration.Bold => TextEmphasis.Bold,
            SimpleTextDecoration.Italic => TextEmphasis.Italic,
            _ => TextEmphasis.None,
        };
    }

    /// <summary>
    /// Only Underline and DoubleUnderline produce an underline, so From never creates a Thick
    /// underline even though ToSimpleTextDecoration accepts one.
    /// </summary>
    private static UnderlineStyle GetUnderlineStyle(SimpleTextDecoration decoration)
    {
        return decoration switch
        {
            SimpleTextDecoration.Underline => UnderlineStyle.SingleLine,
            SimpleTextDecoration.DoubleUnderline => UnderlineStyle.DoubleLine,
            _ => UnderlineStyle.None,
        };
    }

    /// <summary>
    /// Because each decoration feeds exactly one of these three mappers, a style made by From has
    /// at most one of emphasis, underline or strikethrough set.
    /// </summary>
    private static StrikethroughStyle GetStrikethroughStyle(SimpleTextDecoration decoration)
    {
        return decoration switch
        {
            SimpleTextDecoration.Strikethrough => StrikethroughStyle.SingleLine,
            SimpleTextDecoration.DoubleStrikethrough => StrikethroughStyle.DoubleLine,
            _ => StrikethroughStyle.None,
        };
    }

    /// <summary>
    /// Creates a copy of this style that is compatible with Microsoft Word 2010: any underline or strikethrough
    /// becomes a single line, and the highlight colour is used as the text colour when no text colour is set.
    /// </summary>
    public RedlineTextStyle ToCompatibilityMode()
    {
        // If both colours are set the highlight is dropped without being used; if only the
        // highlight is set it becomes the text colour. Emphasis passes through unchanged, and None
        // stays None for both line styles.
        return new RedlineTextStyle
        {
            TextColor = TextColor ?? HighlightColour,
            HighlightColour = null,
            Emphasis = Emphasis,
            Underline = Underline is UnderlineStyle.None ? UnderlineStyle.None : UnderlineStyle.SingleLine,
            Strikethrough = Strikethrough is StrikethroughStyle.None
                ? StrikethroughStyle.None
                : StrikethroughStyle.SingleLine,
        };
    }
}

/// <summary>
/// Extension methods for <see cref="RedlineTextStyle"/>.
/// </summary>
public static class RestrictedTextDecorationExtensions
{
    /// <summary>
    /// Converts a <see cref="RedlineTextStyle"/> to a <see cref="SimpleTextDecoration"/>.
    /// </summary>
    /// <param name="style">The RedlineTextStyle to convert.</param>
    /// <returns>The converted <see cref="SimpleTextDecoration"/>.</returns>
    public static SimpleTextDecoration ToSimpleTextDecoration(this RedlineTextStyle style)
    {
        // The checks run in a fixed priority: bold, italic, underline, then strikethrough, and the
        // first match wins. A style that is both bold and struck through, for example, comes back
        // as Bold alone, so this is lossy for combined styles.
        var emphasis = style.Emphasis;
        // Emphasis is tested with HasFlag, so a combined Bold and Italic value returns Bold.
        if (emphasis.HasFlag(TextEmphasis.Bold))
        {
            return SimpleTextDecoration.Bold;
        }

        if (emphasis.HasFlag(TextEmphasis.Italic))
        {
            return SimpleTextDecoration.Italic;
        }

        switch (style.Underline)
        {
            case UnderlineStyle.SingleLine:
            // Thick has no SimpleTextDecoration of its own and is folded into the plain single
            // underline.
            case UnderlineStyle.Thick:
                return SimpleTextDecoration.Underline;
            case UnderlineStyle.DoubleLine:
                return SimpleTextDecoration.DoubleUnderline;
        }

        // Underline styles not listed above fall through to here, so a style with such an
        // underline can still report its strikethrough.
        switch (style.Strikethrough)
        {
            case StrikethroughStyle.SingleLine:
                return SimpleTextDecoration.Strikethrough;
            case StrikethroughStyle.DoubleLine:
                return SimpleTextDecoration.DoubleStrikethrough;
        }

        // Colours are ignored entirely; two styles differing only in colour convert to the same
        // decoration.
        return SimpleTextDecoration.None;
    }
}
