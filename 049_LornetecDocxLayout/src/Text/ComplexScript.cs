using System.Runtime.CompilerServices;
using static Lornetec.Docx.Layout.Text.InvisibleFormatCharacters;

namespace Lornetec.Docx.Layout.Text;

/// <summary>
/// Every predicate here works on whole scalars, so a surrogate pair is never split by the scans
/// below.
/// </summary>
internal static class ComplexScript
{
    /// <summary>
    /// Whether the codepoint is a **Strong RTL** letter — one of the scripts whose words run
    /// right-to-left and whose glyphs join cursively, so a run of them calls for shaping (Bidi spec,
    /// Strong text).
    /// </summary>
    public static bool IsStrongRtl(int cp) =>
        cp is (>= 0x0590 and <= 0x08FF)        // Hebrew, Arabic, Syriac, Thaana, NKo, Samaritan, Mandaic
        or (>= 0xFB1D and <= 0xFDFF)           // Hebrew and Arabic presentation forms
        or (>= 0xFE70 and <= 0xFEFF)           // Arabic presentation forms-B
        or (>= 0x10800 and <= 0x10FFF)         // Cypriot .. Old Hungarian, all RTL
        or (>= 0x1E800 and <= 0x1EFFF);        // Mende Kikakui .. Adlam, all RTL

    /// <summary>
    /// The script behind a Strong RTL codepoint — <see cref="RtlScript.None"/> for anything that is not one —
    /// so each run can carry its own face rather than Arabic's.
    /// </summary>
    public static RtlScript ScriptFamilyOf(int cp) => cp switch
    {
        >= 0x0590 and <= 0x05FF or (>= 0xFB1D and <= 0xFB4F) => RtlScript.Hebrew,
        >= 0x0600 and <= 0x06FF or (>= 0x0750 and <= 0x077F) or (>= 0x0870 and <= 0x08FF)
            or (>= 0xFB50 and <= 0xFDFF) or (>= 0xFE70 and <= 0xFEFF) or (>= 0x1EE00 and <= 0x1EEFF) => RtlScript.Arabic,
        >= 0x0700 and <= 0x074F or (>= 0x0860 and <= 0x086F) => RtlScript.Syriac,
        >= 0x0780 and <= 0x07BF => RtlScript.Thaana,
        >= 0x07C0 and <= 0x07FF => RtlScript.Nko,
        >= 0x0800 and <= 0x083F => RtlScript.Samaritan,
        >= 0x0840 and <= 0x085F => RtlScript.Mandaic,
        _ => IsStrongRtl(cp) ? RtlScript.Other : RtlScript.None,
    };

    /// <summary>
    /// The scripts <see cref="ScriptFamilyOf"/> tells apart.
    /// </summary>
    public enum RtlScript : byte
    {
        /// <summary>
        /// None comes first, so a default-initialised RtlScript means "not Strong RTL".
        /// </summary>
        None,
        Hebrew,
        Arabic,
        Syriac,
        Thaana,
        Nko,
        Samaritan,
        Mandaic,
        /// <summary>
        /// Other covers Strong RTL ranges the switch does not name, such as U+1E800 Mende Kikakui.
        /// </summary>
        Other,
    }

    /// <summary>
    /// Whether a codepoint is one of the **zero-width bidi controls** — <c>U+2066</c> LEFT-TO-RIGHT ISOLATE,
    /// <c>U+2067</c> RIGHT-TO-LEFT ISOLATE, <c>U+2068</c> FIRST STRONG ISOLATE, <c>U+2069</c> POP DIRECTIONAL
    /// ISOLATE, the marks <c>U+200E</c>/<c>U+200F</c>, the embedding marks <c>U+202A</c>..<c>U+202E</c>, or
    /// <c>U+061C</c> ARABIC LETTER MARK. They steer the Unicode Bidirectional Algorithm without contributing a
    /// glyph of their own, so a line carrying one must still take the complex path.
    /// </summary>
    public static bool IsZeroWidthBidiControl(int cp) =>
        cp is 0x200E or 0x200F or 0x061C or >= 0x202A and <= 0x202E or >= 0x2066 and <= 0x2069;

    /// <param name="text">Any string; may contain no RTL.</param>
    public static bool RequiresShaping(string text)
    {
        // A zero-width bidi control (RLM/LRM, the embedding/override marks, the isolates, the Arabic letter
        // mark) or an invisible format character also calls for the complex path, so the caller routes its line
        // there rather than measuring it with per-character advances (see `IsZeroWidthBidiControl`). Neither
        // forces RTL on its own.
        int i = 0;
        while (i < text.Length)
        {
            // DecodeAt yields one scalar and the number of UTF-16 units it took, so a surrogate
            // pair advances by two and a supplementary RTL letter such as Adlam is tested whole.
            var (cp, step) = SurrogateScalar.DecodeAt(text, i);
            // Every codepoint these three checks accept sits at or above U+0590, so the cheap
            // bound skips them for Latin text; an unpaired surrogate is tested as it decodes.
            if (cp >= 0x0590 && (IsStrongRtl(cp) || IsZeroWidthBidiControl(cp) || IsInvisible(cp)))
                return true;
            i += step;
        }
        // Empty text and text with only left-to-right or neutral characters stay on the
        // per-character path.
        return false;
    }

    /// <summary>
    /// The paragraph direction: right-to-left when the text holds any right-to-left letter (bidi class R or
    /// AL), otherwise left-to-right. Every RTL block sits at or past <c>U+0590</c>, so the bidi-class table is
    /// consulted only there.
    /// </summary>
    public static TextDirection DirectionOf(string text)
    {
        int i = 0;
        while (i < text.Length)
        {
            var (cp, step) = SurrogateScalar.DecodeAt(text, i);
            // Only R and AL decide here; a bidi control alone does not make the paragraph
            // right-to-left, and the first such letter settles the answer.
            if (cp >= 0x0590 && BidiData.ClassOf(cp) is BidiClass.R or BidiClass.AL)
                return TextDirection.RightToLeft;
            i += step;
        }
        return TextDirection.LeftToRight;
    }
}
