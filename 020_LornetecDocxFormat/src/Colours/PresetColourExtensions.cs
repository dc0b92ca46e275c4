using System.Drawing;

namespace Lornetec.Docx.Format.Colours;

/// <summary>
/// Names of a:prstClr (ST_PresetColorVal) and of w:highlight (ST_HighlightColor).
/// </summary>
internal static class PresetColourExtensions
{
    /// <summary>
    /// The preset names are the CSS colour names, written with the short prefixes dk, lt and med
    /// or in full, and with "grey" or "gray"; matching ignores case. Where the two lists share a
    /// name (e.g. green) the DrawingML value is used. darkYellow appears only among the highlight
    /// colours. System colours (Window, Control, ...) are not presets.
    /// </summary>
    public static bool TryParsePresetColor(this string? name, out Color colour)
    {
        colour = Color.Empty;

        if (string.IsNullOrEmpty(name))
        {
            return false;
        }

        if (name.Equals("darkYellow", StringComparison.OrdinalIgnoreCase))
        {
            colour = Color.FromArgb(0x80, 0x80, 0x00);
            return true;
        }

        var fullName = ExpandPrefix(name).Replace("grey", "gray", StringComparison.OrdinalIgnoreCase);

        if (!Enum.TryParse(fullName, ignoreCase: true, out KnownColor known) ||
            !Enum.IsDefined(known) ||
            int.TryParse(fullName, out _))
        {
            return false;
        }

        var knownColour = Color.FromKnownColor(known);
        if (knownColour.IsSystemColor)
        {
            return false;
        }

        colour = Color.FromArgb(knownColour.ToArgb());
        return true;
    }

    private static string ExpandPrefix(string name)
    {
        if (name.StartsWith("dk", StringComparison.Ordinal))
        {
            return "dark" + name.Substring(2);
        }

        if (name.StartsWith("lt", StringComparison.Ordinal))
        {
            return "light" + name.Substring(2);
        }

        if (name.StartsWith("med", StringComparison.Ordinal) && !name.StartsWith("medium", StringComparison.Ordinal))
        {
            return "medium" + name.Substring(3);
        }

        return name;
    }
}
