/*
 * Turns a RedlineTextStyle into run style properties, yielding a colour, shading, underline and
 * strike in that order, each only when the style sets it. Callers layer the result with
 * WithProperties onto a base run style, such as a numbering level's or a run's.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Lornetec.Docx.Common.Settings;
using Lornetec.Docx.Model.Styles.Properties;

namespace Lornetec.Docx.Redline;

internal static class RedlineTextStyleExtensions
{
    /// <summary>
    /// This is a lazy iterator, so each enumeration re-runs the checks. A style with nothing set
    /// yields an empty sequence, and an unhandled enum value throws during enumeration rather than
    /// when the method is called.
    /// </summary>
    public static IEnumerable<StyleProperty> ToRunProperties(this RedlineTextStyle style)
    {
        if (TryGetTextColour(style, out Color? textColor))
        {
            yield return textColor;
        }

        if (TryGetShading(style, out Shd? shading))
        {
            yield return shading;
        }

        if (TryGetUnderline(style, out Underline? underlineStyle))
        {
            yield return underlineStyle;
        }

        if (TryGetStrikeThrough(style, out StyleProperty? strikeThrough))
        {
            yield return strikeThrough;
        }
    }

    private static bool TryGetTextColour(RedlineTextStyle style, [NotNullWhen(true)] out Color? textColour)
    {
        textColour = null;
        if (style.TextColor is not { } color)
        {
            return false;
        }

        textColour = Color.From(color);
        return true;
    }

    private static bool TryGetShading(RedlineTextStyle style, [NotNullWhen(true)] out Shd? shading)
    {
        shading = null;
        // An empty highlight colour is treated the same as none, so no shading is produced.
        if (style.HighlightColour is not { } color || color.IsEmpty)
        {
            return false;
        }

        shading = color.ToShading();
        return true;
    }

    private static bool TryGetUnderline(RedlineTextStyle style, [NotNullWhen(true)] out Underline? underline)
    {
        underline = null;
        if (style.Underline == UnderlineStyle.None)
        {
            return false;
        }

        // The strings are WordprocessingML underline values; the remaining four arguments are left
        // null.
        underline = style.Underline switch
        {
            UnderlineStyle.SingleLine => new Underline("single", null, null, null, null),
            UnderlineStyle.DoubleLine => new Underline("double", null, null, null, null),
            UnderlineStyle.Thick => new Underline("thick", null, null, null, null),
            _ => throw new ArgumentOutOfRangeException(nameof(style), style, "unhandled underline style"),
        };

        return true;
    }

    private static bool TryGetStrikeThrough(RedlineTextStyle style, [NotNullWhen(true)] out StyleProperty? strikeThrough)
    {
        strikeThrough = null;
        if (style.Strikethrough == StrikethroughStyle.None)
        {
            return false;
        }

        // Single maps to Strike and double maps to Dstrike, and both are returned as the base
        // StyleProperty type.
        strikeThrough = style.Strikethrough switch
        {
            StrikethroughStyle.SingleLine => new Strike(true),
            StrikethroughStyle.DoubleLine => new Dstrike(true),
            _ => throw new ArgumentOutOfRangeException(
                nameof(style),
                style,
                "unhandled strike though style"
            ),
        };

        return true;
    }
}
