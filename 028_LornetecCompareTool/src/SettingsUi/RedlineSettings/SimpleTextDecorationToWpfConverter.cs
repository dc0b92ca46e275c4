/*
 * Turns a SimpleTextDecoration into a WPF TextDecorationCollection for one-way bindings. It builds
 * a new collection on each call. Single styles reuse the first built-in underline or strikethrough
 * decoration. Double styles add a second decoration at the same location, shifted by a pen offset.
 */
using System;
using System.Windows;
using System.Windows.Data;
using Lornetec.Docx.Common.Settings;

namespace Lornetec.CompareTool.SettingsUi.RedlineSettings;

public class SimpleTextDecorationToWpfConverter : IValueConverter
{
    public object? Convert(object? value, System.Type targetType, object? parameter,
        System.Globalization.CultureInfo culture)
    {
        // Input that is not a SimpleTextDecoration, including null, gives null rather than an
        // empty collection.
        if (!(value is SimpleTextDecoration simpleTextDecoration))
            return null;
        switch (simpleTextDecoration)
        {
            case SimpleTextDecoration.Underline:
            {
                var textDecorations = new TextDecorationCollection();
                // Only the first element of the built-in collection is taken, so it can be
                // combined with other decorations in a new collection.
                textDecorations.Add(TextDecorations.Underline[0]);
                return textDecorations;
            }
            case SimpleTextDecoration.DoubleUnderline:
            {
                var textDecorations = new TextDecorationCollection();
                textDecorations.Add(TextDecorations.Underline[0]);
                // The second underline shares the first one's location but is shifted by PenOffset
                // 2.0, so two separate lines are drawn.
                textDecorations.Add(new TextDecoration
                {
                    Location = TextDecorationLocation.Underline,
                    PenThicknessUnit = TextDecorationUnit.Pixel,
                    PenOffset = 2.0
                });
                return textDecorations;
            }
            case SimpleTextDecoration.Strikethrough:
            {
                var textDecorations = new TextDecorationCollection();
                textDecorations.Add(TextDecorations.Strikethrough[0]);
                return textDecorations;
            }
            case SimpleTextDecoration.DoubleStrikethrough:
            {
                var textDecorations = new TextDecorationCollection();
                textDecorations.Add(TextDecorations.Strikethrough[0]);
                // The -0.5 offset shifts the extra strike line away from the standard one.
                textDecorations.Add(new TextDecoration
                {
                    Location = TextDecorationLocation.Strikethrough,
                    PenThicknessUnit = TextDecorationUnit.Pixel,
                    PenOffset = -0.5
                });
                return textDecorations;
            }
            // Any other enum value gives an empty collection, so the bound text shows no line.
            default:
                return new TextDecorationCollection();
        }
    }

    public object ConvertBack(object? value, System.Type targetType, object? parameter, System.Globalization.CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
