using Lornetec.Docx.Layout.Model;
using SkiaSharp;

namespace Lornetec.Docx.Layout.Text;

/// <summary>
/// The whitespace classification shared by justification and glyph positioning: which spaces
/// are widened by the justification spacing and which keep their natural advance.
/// </summary>
internal static class LayoutWhitespace
{
    /// <summary>
    /// True for the two non‑break space characters: U+00A0 no-break space and the U+202F
    /// narrow no‑break space.
    /// </summary>
    public static bool IsNonBreakingSpace(char ch) =>
        ch is '\u00A0' or '\u202F';

    /// <summary>
    /// True for a character whose advance is widened by the justification spacing:
    /// White_Space, except the two non‑break spaces, which keep their natural advance.
    /// </summary>
    public static bool IsExpandable(char ch) =>
        char.IsWhiteSpace(ch) && !IsNonBreakingSpace(ch);
}
