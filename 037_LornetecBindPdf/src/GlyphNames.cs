/*
 * Tests font and glyph names: IsSubset spots a six-letter subset tag, and InAgl reports whether a
 * glyph name maps to Unicode through PdfPig's Adobe Glyph List or ZapfDingbats tables.
 */
using System.Text.RegularExpressions;
using static UglyToad.PdfPig.Fonts.GlyphList;

namespace Lornetec.Bind.Pdf;

/// Glyph-name helpers for PDFs whose <c>/Differences</c> names aren't plain AGL
/// names.
internal static partial class GlyphNames
{
    /// <summary>
    /// Index-style names such as g12 or cid300 are never treated as mapped.
    /// </summary>
    [GeneratedRegex("^(?:c|cid|g|gid|glyph|index|x|C|G)[0-9]+$")]
    private static partial Regex IsCidish();
    // Subset tags: six uppercase letters followed by '+'.
    [GeneratedRegex(@"^[A-Z]{6}\+")]
    private static partial Regex IsSubsetTag();

    public static bool IsSubset(string baseFont) => IsSubsetTag().IsMatch(baseFont);

    public static bool InAgl(string name)
    {
        // .notdef counts as mapped, so it never marks a font as undecodable.
        if (name == ".notdef") return true;
        if (IsCidish().IsMatch(name)) return false;
        try
        {
            return AdobeGlyphList.NameToUnicode(name) is not null
                || ZapfDingbats.NameToUnicode(name) is not null;
        }
        catch (Exception e) when (e is FormatException or ArgumentException or OverflowException)
        {
            return false;
        }
    }
}
