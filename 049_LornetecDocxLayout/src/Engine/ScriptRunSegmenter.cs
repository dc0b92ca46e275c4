using Lornetec.Docx.Layout.Fonts;
using Lornetec.Docx.Layout.Model;
using Lornetec.Docx.Layout.Text;

namespace Lornetec.Docx.Layout.Engine;

/// <summary>
/// ECMA-376 17.10 font SLOT resolution per codepoint: resolves whether each codepoint of a run
/// renders in the ASCII, East Asian or complex-script slot, and splits the run into same-slot
/// segments so each segment is shaped in its slot's font family.
/// </summary>
internal static class ScriptRunSegmenter
{
    /// <summary>
    /// The font slot a scalar's glyphs resolve in.
    /// </summary>
    public enum Slot
    {
        Ascii,
        EastAsia,
        ComplexScript,
    }

    /// <summary>
    /// Maximal same-slot runs (complex-script runs also split where the RTL script family
    /// changes); (Start, Length, Slot, FirstCodepoint) in UTF-16 char offsets of the ORIGINAL
    /// text — the caller slices <c>text.Substring(Start, Length)</c>.
    /// </summary>
    public static IEnumerable<Segment> Segments(
        string text, FontHint hint, bool rtl = false, bool hasEastAsianFont = true)
    {
        ArgumentNullException.ThrowIfNull(text);
        if (text.Length == 0)
        {
            yield break;
        }

        var (cp, _) = SurrogateScalar.DecodeAt(text, 0);
        var slot = SlotFor(cp, hint, rtl, hasEastAsianFont);
        var complexScript = slot == Slot.ComplexScript
            ? ComplexScript.ScriptFamilyOf(cp)
            : ComplexScript.RtlScript.None;
        var start = 0;
        var pos = 0;
        while (pos < text.Length)
        {
            var (codepoint, width) = SurrogateScalar.DecodeAt(text, pos);
            var newSlot = SlotFor(codepoint, hint, rtl, hasEastAsianFont);
            // pos > start keeps the first scalar from closing an empty segment.
            if (pos > start && newSlot != slot)
            {
                yield return new Segment(
                    start,
                    pos - start,
                    slot,
                    SurrogateScalar.DecodeAt(text, start).Item1);
                start = pos;
                slot = newSlot;
                // The RTL family is reset on each slot change so a new complex-script segment
                // begins with its own family.
                complexScript = newSlot == Slot.ComplexScript
                    ? ComplexScript.ScriptFamilyOf(codepoint)
                    : ComplexScript.RtlScript.None;
            }
            else if (newSlot == Slot.ComplexScript)
            {
                // A change of RTL script family splits the complex-script run.
                var scriptFamily = ComplexScript.ScriptFamilyOf(codepoint);
                // A neutral codepoint (family None) neither splits the run nor replaces the
                // tracked family, so spaces between two Arabic words stay in one segment.
                if (scriptFamily != ComplexScript.RtlScript.None
                    && complexScript != ComplexScript.RtlScript.None
                    && scriptFamily != complexScript)
                {
                    yield return new Segment(
                        start,
                        pos - start,
                        slot,
                        SurrogateScalar.DecodeAt(text, start).Item1);
                    start = pos;
                    slot = newSlot;
                    complexScript = scriptFamily;
                }
                else if (scriptFamily != ComplexScript.RtlScript.None)
                {
                    complexScript = scriptFamily;
                }
            }

            // Width is 2 for a surrogate pair, so segment offsets never fall inside a pair.
            pos += width;
        }

        // The final segment is always emitted, so non-empty text yields at least one segment.
        yield return new Segment(
            start,
            text.Length - start,
            slot,
            SurrogateScalar.DecodeAt(text, start).Item1);
    }

    /// <summary>
    /// The font SLOT a scalar's glyphs resolve in: strong RTL, East Asian and strong Latin
    /// codepoints decide on their own; otherwise the run direction and the font hint do.
    /// </summary>
    public static Slot SlotFor(
        int codepoint, FontHint hint, bool rtl = false, bool hasEastAsianFont = true)
    {
        // The order of these checks is the precedence: a codepoint that is strong RTL never
        // reaches the East Asian or Latin tests.
        if (ComplexScript.IsStrongRtl(codepoint))
        {
            return Slot.ComplexScript;
        }

        if (EastAsianScript.IsEastAsian(codepoint))
        {
            return Slot.EastAsia;
        }

        if (EastAsianScript.IsStrongLatin(codepoint))
        {
            return Slot.Ascii;
        }

        // Only weak and neutral codepoints reach this point, so in an RTL run they follow the
        // complex-script font.
        if (rtl)
        {
            return Slot.ComplexScript;
        }

        return hint switch
        {
            // East Asian hint: non-ASCII goes to the East Asian slot when an East Asian font exists.
            FontHint.EastAsia => codepoint >= 128 && hasEastAsianFont ? Slot.EastAsia : Slot.Ascii,
            FontHint.ComplexScript => Slot.ComplexScript,
            _ => Slot.Ascii,
        };
    }

    /// <summary>
    /// The style carrying the resolved slot's effective family; returns the same instance when
    /// the family is unchanged.
    /// </summary>
    public static RunProperties ApplySlot(RunProperties style, Slot slot)
    {
        string? family;
        if (slot == Slot.ComplexScript)
        {
            // The complex-script style is derived first so any complex-script size or weight apply
            // before the family is picked.
            var complexScriptStyle = style.ForComplexScript();
            family = complexScriptStyle.ComplexScriptFontFamily ?? complexScriptStyle.FontFamily;
            return family == complexScriptStyle.FontFamily
                ? complexScriptStyle
                : complexScriptStyle with { FontFamily = family };
        }

        // The East Asian slot falls back to the platform's East Asian family before the run's own family.
        family = slot == Slot.EastAsia
            ? style.RealEastAsianFontFamily
                ?? PlatformFontDefaults.EastAsianFallbackFamily
                ?? style.FontFamily
            : style.FontFamily;
        // Returning the same instance lets callers compare by reference to see that nothing
        // changed.
        return family == style.FontFamily ? style : style with { FontFamily = family };
    }

    /// <summary>One slot-homogeneous run and its first codepoint.</summary>
    public readonly record struct Segment(int Start, int Length, Slot Slot, int FirstCodepoint);
}
