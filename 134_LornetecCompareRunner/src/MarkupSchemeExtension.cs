using Lornetec.Docx.Common.Settings;

namespace Lornetec.CompareRunner;

public static class MarkupSchemeExtension
{
    /// <summary>
    /// Converts the entire markup schema to redline settings.
    /// </summary>
    /// <remarks>
    /// Any text style which has not been defined in the input falls back to the given defaults.
    /// </remarks>
    /// <returns>
    /// The redline settings built from the markup schema.
    /// </returns>
    public static RedlineSettings ToRedlineSettings(this MarkupScheme? settings, RedlineSettings defaults)
    {
        // A missing scheme returns the defaults object itself, not a copy.
        if (settings == null)
        {
            return defaults;
        }

        // Each of the four styles falls back on its own, so a scheme may override just insertions
        // and keep the other defaults.
        return new RedlineSettings()
        {
            TextDeletion = settings.TextDeletion.ToRedlineTextStyle(defaults.TextDeletion),
            TextInsertion = settings.TextInsertion.ToRedlineTextStyle(defaults.TextInsertion),
            TextMoveFrom = settings.TextMoveFrom.ToRedlineTextStyle(defaults.TextMoveFrom),
            TextMoveTo = settings.TextMoveTo.ToRedlineTextStyle(defaults.TextMoveTo),
        };
    }
    
    /// <summary>
    /// Converts a single text style to a redline text style.
    /// </summary>
    public static RedlineTextStyle ToRedlineTextStyle(this MarkupSchemeTextStyle? style, RedlineTextStyle defaults)
    {
        // Once a style is given, it replaces the default entirely: fields left null stay null
        // instead of taking the default values.
        if (style == null)
        {
            return defaults;
        }

        // WordApiTextDecoration and WordApiTextColor are not carried into the redline text style.
        return new RedlineTextStyle()
        {
            HighlightColour = style.HighlightColour,
            TextColor = style.TextColor,
            // The scheme has no emphasis, and an unset underline or strikethrough means none.
            Emphasis = TextEmphasis.None,
            Underline = style.Underline ?? UnderlineStyle.None,
            Strikethrough = style.Strikethrough ?? StrikethroughStyle.None
        };
    }
}
