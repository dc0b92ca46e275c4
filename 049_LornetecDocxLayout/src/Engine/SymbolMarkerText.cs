/*
 * Rewrites numbering-symbol characters in run text so the marker shows with the run's resolved
 * font. Text without any marker comes back unchanged; otherwise the font is resolved once and each
 * marker is mapped on its own.
 */
using Lornetec.Docx.Layout.Fonts;
using Lornetec.Docx.Layout.Parsing;
using Lornetec.Docx.Layout.Model;

namespace Lornetec.Docx.Layout.Engine;

/// <summary>Normalizes legacy numbering-symbol codepoints without mutating document markup.</summary>
internal static class SymbolMarkerText
{
    public static string Resolve(string text, RunProperties style, IFontEnvironment fonts)
    {
        var hasMarker = false;
        foreach (var ch in text)
            if (IsMarker(ch)) { hasMarker = true; break; }
        if (!hasMarker) return text;

        var resolved = fonts.Resolve(style.FontFamily, style.Bold, style.Italic);
        var sb = new System.Text.StringBuilder(text.Length);
        foreach (var ch in text) sb.Append(IsMarker(ch) ? CoveredReplacement(ch, resolved) : ch);
        return sb.ToString();
    }

    private static bool IsMarker(char ch) => ch == '\u00B7' || ch is >= '\uF000' and <= '\uF0FF';

    private static char CoveredReplacement(char ch, ResolvedFont font)
    {
        // A middle dot is first tried as U+F0B7. If the typeface lacks that glyph, the legacy
        // bullet equivalent is used, and the original character is kept when there is none.
        var symbol = ch == '\u00B7' ? '\uF0B7' : ch;
        if (FontCoverage.Covers(font.Typeface, symbol)) return symbol;
        return OrdinalFormatter.LegacySymbolBulletEquivalent(ch) ?? ch;
    }
}
