/*
 * Declares P/Invoke bindings to HarfBuzz's OpenType MATH table queries in the native
 * libHarfBuzzSharp library. They cover math constants, per-glyph italic correction and top-accent
 * attachment, size variants, glyph assembly parts and the minimum connector overlap. Only the
 * has-data query is private; HasData turns its C int result into a bool.
 */
using System.Runtime.InteropServices;
using HarfBuzzSharp;

namespace Lornetec.Docx.Layout.Engine.MathLayout;

// hb_ot_math_* entry points, dynamically linked from libHarfBuzzSharp. hb_bool_t is a C `int`;
// hb_position_t arguments are 32-bit.
internal static class HbMath
{
    [DllImport("libHarfBuzzSharp", EntryPoint = "hb_ot_math_has_data")]
    private static extern int Native_HasData(nint p0);

    [DllImport("libHarfBuzzSharp", EntryPoint = "hb_ot_math_get_constant")]
    internal static extern int hb_ot_math_get_constant(nint font,
        OpenTypeMathConstant constant);

    [DllImport("libHarfBuzzSharp", EntryPoint = "hb_ot_math_get_glyph_italics_correction")]
    internal static extern int hb_ot_math_get_glyph_italics_correction(nint font, uint glyph);

    [DllImport("libHarfBuzzSharp", EntryPoint = "hb_ot_math_get_glyph_top_accent_attachment")]
    internal static extern int hb_ot_math_get_glyph_top_accent_attachment(nint font, uint glyph);

    /// <summary>
    /// Follows HarfBuzz's paging convention: the return value is the total count, and variantsCount
    /// goes in as the array's capacity and comes back as the number actually written from
    /// startOffset. A null array can query the total first.
    /// </summary>
    [DllImport("libHarfBuzzSharp", EntryPoint = "hb_ot_math_get_glyph_variants")]
    internal static extern uint hb_ot_math_get_glyph_variants(
        nint font, uint glyph, Direction direction,
        uint startOffset, ref uint variantsCount,
        [In, Out] OpenTypeMathGlyphVariant[]? variants);

    [DllImport("libHarfBuzzSharp", EntryPoint = "hb_ot_math_get_glyph_assembly")]
    internal static extern uint hb_ot_math_get_glyph_assembly(
        nint font, uint glyph, Direction direction,
        uint startOffset, ref uint partsCount,
        [In, Out] OpenTypeMathGlyphPart[]? parts,
        ref int italicsCorrection);

    [DllImport("libHarfBuzzSharp", EntryPoint = "hb_ot_math_get_min_connector_overlap")]
    internal static extern int hb_ot_math_get_min_connector_overlap(nint font, Direction direction);

    public const Direction TopToBottom = Direction.TopToBottom;

    public static bool HasData(nint face)
    {
        // Any nonzero hb_bool_t counts as true, as in C.
        return Native_HasData(face) != 0;
    }
}
