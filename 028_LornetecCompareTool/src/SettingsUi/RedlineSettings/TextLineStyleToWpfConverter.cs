/*
 * Turns a LineStyle into one WPF TextDecorationCollection by joining the decorations made for its
 * underline and for its strikethrough, so both can show together. Each part maps None to nothing,
 * SingleLine to the first built-in decoration, and DoubleLine to that decoration plus an extra
 * offset line. An unknown enum value throws. Only the source-to-target direction is supported.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using Lornetec.Docx.Common.Settings;

namespace Lornetec.CompareTool.SettingsUi.RedlineSettings;

public class TextLineStyleToWpfConverter : IValueConverter
{
    public object? Convert(object? value, System.Type targetType, object? parameter,
        System.Globalization.CultureInfo culture)
    {
        // Input that is not a LineStyle, including null, returns null.
        if (!(value is LineStyle lineStyle))
            return null;
        // Both iterators are lazy, and the collection constructor enumerates them here, so an
        // out-of-range style throws from Convert itself. For example, a DoubleLine underline with
        // a SingleLine strikethrough gives three decorations: two underlines, then one
        // strikethrough.
        return new TextDecorationCollection(
            UnderlineToWpf(lineStyle.Underline)
                .Concat(StrikethroughToWpf(lineStyle.Strikethrough)));
    }

    private static IEnumerable<TextDecoration> UnderlineToWpf(UnderlineStyle underline)
    {
        switch (underline)
        {
            case UnderlineStyle.None:
                break;
            case UnderlineStyle.SingleLine:
                yield return TextDecorations.Underline[0];
                break;
            case UnderlineStyle.DoubleLine:
                yield return TextDecorations.Underline[0];
                // Same location as the first underline, shifted by PenOffset 2.0 so two distinct
                // lines are drawn.
                yield return new TextDecoration
                {
                    Location = TextDecorationLocation.Underline,
                    PenThicknessUnit = TextDecorationUnit.Pixel,
                    PenOffset = 2.0
                };
                break;
            default:
                throw new ArgumentOutOfRangeException(nameof(underline), underline,
                    "Unexpected underline style");
        }
    }

    private static IEnumerable<TextDecoration> StrikethroughToWpf(StrikethroughStyle strikethrough)
    {
        switch (strikethrough)
        {
            case StrikethroughStyle.None:
                break;
            case StrikethroughStyle.SingleLine:
                yield return TextDecorations.Strikethrough[0];
                break;
            case StrikethroughStyle.DoubleLine:
                yield return TextDecorations.Strikethrough[0];
                // The -0.5 offset shifts this second strike line away from the standard one.
                yield return new TextDecoration()
                {
                    Location = TextDecorationLocation.Strikethrough,
                    PenThicknessUnit = TextDecorationUnit.Pixel,
                    PenOffset = -0.5
                };
                break;
            default:
                throw new ArgumentOutOfRangeException(nameof(strikethrough), strikethrough,
                    "Unexpected strikethrough style");
        }
    }

    /// <summary>
    /// One-way only: converting a value back to the source throws.
    /// </summary>
    public object ConvertBack(object? value, System.Type targetType, object? parameter, System.Globalization.CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
