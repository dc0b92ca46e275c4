/*
 * Translates a redline text style from the settings into run-level style properties.
 * StyleProperties yields them lazily in a fixed order: bold and italic from the emphasis flags,
 * then text colour, highlight shading, underline and strikethrough. Each helper contributes
 * nothing when its setting is absent or None. Underline and strikethrough values outside the
 * mapped cases throw ArgumentOutOfRangeException, and only once the sequence is enumerated.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using ColorShadingExtensions;
using Lornetec.Docx.Common.Settings;
using Lornetec.Docx.Model.Styles.Properties;

namespace RedlineStyleMapping;

internal static class RedlineStyleExtensions
{
    /// <summary>
    /// Converts <see cref="RedlineTextStyle"/> into a collection of <see cref="StyleProperty"/>
    /// </summary>
    public static IEnumerable<StyleProperty> StyleProperties(this RedlineTextStyle style)
    {
        foreach (var emphasis in RedlineStyleExtensions.ToProperties(style.Emphasis))
        {
            yield return emphasis;
        }

        if (RedlineStyleExtensions.TryGetTextColour(style, out var textColour))
        {
            yield return textColour;
        }

        if (RedlineStyleExtensions.TryGetHighlightColour(style, out var highlightColour))
        {
            yield return highlightColour;
        }

        if (RedlineStyleExtensions.TryGetUnderline(style, out var underline))
        {
            yield return underline;
        }

        if (RedlineStyleExtensions.TryGetStrikethrough(style, out var strikeThrough))
        {
            yield return strikeThrough;
        }
    }

    /// <summary>
    /// The flags are tested independently, so Bold|Italic yields two properties and no flags yield
    /// none.
    /// </summary>
    private static IEnumerable<StyleProperty> ToProperties(TextEmphasis emphasis)
    {
        if (emphasis.HasFlag(TextEmphasis.Bold))
        {
            yield return new Bold(IsActive: true);
        }

        if (emphasis.HasFlag(TextEmphasis.Italic))
        {
            yield return new Italic(IsActive: true);
        }
    }

    /// <summary>
    /// A null colour setting means no colour property; otherwise the value is converted with
    /// Color.From.
    /// </summary>
    private static bool TryGetTextColour(RedlineTextStyle style, [NotNullWhen(true)] out Color? textColour)
    {
        textColour = null;
        var redlineTextColour = style.TextColor;
        if (redlineTextColour == null)
        {
            return false;
        }

        textColour = Color.From(redlineTextColour.Value);
        return true;
    }

    /// <summary>
    /// Null and empty highlight colours are both treated as no highlight; any other colour becomes
    /// shading through ToShading.
    /// </summary>
    private static bool TryGetHighlightColour(RedlineTextStyle style, [NotNullWhen(true)] out Shd? shading)
    {
        shading = null;
        var redlineHighlightColour = style.HighlightColour;
        if (redlineHighlightColour == null || redlineHighlightColour.Value.IsEmpty)
        {
            return false;
        }

        shading = ShadingColorExtensions.ToShading(redlineHighlightColour.Value);
        return true;
    }

    private static bool TryGetUnderline(RedlineTextStyle style, [NotNullWhen(true)] out Underline? underline)
    {
        underline = null;

        if (style.Underline == UnderlineStyle.None)
        {
            return false;
        }

        // Each underline kind maps to the value string "single", "double" or "thick", with the
        // remaining arguments left null.
        underline = style.Underline switch
        {
            UnderlineStyle.SingleLine => new Underline("single", null, null, null, null),
            UnderlineStyle.DoubleLine => new Underline("double", null, null, null, null),
            UnderlineStyle.Thick => new Underline("thick", null, null, null, null),
            _ => throw new ArgumentOutOfRangeException(nameof(style), style, "unhandled underline style"),
        };

        return true;
    }

    private static bool TryGetStrikethrough(RedlineTextStyle style, [NotNullWhen(true)] out StyleProperty? strikeThrough)
    {
        strikeThrough = null;

        if (style.Strikethrough == StrikethroughStyle.None)
        {
            return false;
        }

        // Single strikethrough becomes Strike and double becomes Dstrike, so at most one of the
        // two properties is emitted.
        strikeThrough = style.Strikethrough switch
        {
            StrikethroughStyle.SingleLine => new Strike(true),
            StrikethroughStyle.DoubleLine => new Dstrike(true),
            _ => throw new ArgumentOutOfRangeException(nameof(style), style, "unhandled strike though style"),
        };

        return true;
    }
}
