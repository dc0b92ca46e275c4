using SkiaSharp;

namespace Lornetec.Docx.Layout.Fonts;

/// <summary>
/// Creates SKFont with the layout-held rendering settings, so the measurer walks glyphs with
/// the same font configuration the rasterizer fills them with.
/// </summary>
internal static class SkFontFactory
{
    public static SKFont Create(SKTypeface typeface, float size)
    {
        // Negative disables subpixel positioning and uses slight hinting; 0 adds subpixel-AA
        // edging; positive turns hinting off; 2 aliases, other positives antialias.
        int packageTextRenderGeometryRuleIdentity = ConfigData.PackageTextRenderGeometryRuleIdentity;
        return new SKFont
        {
            Typeface = typeface,
            Size = size,
            Subpixel = (packageTextRenderGeometryRuleIdentity >= 0),
            Hinting = ((packageTextRenderGeometryRuleIdentity > 0) ? SKFontHinting.None : SKFontHinting.Slight),
            Edging = ((packageTextRenderGeometryRuleIdentity == 2) ? SKFontEdging.Alias : ((packageTextRenderGeometryRuleIdentity == 0) ? SKFontEdging.SubpixelAntialias : SKFontEdging.Antialias))
        };
    }

    /// <summary>
    /// The default size is 12, for callers that only need glyph lookup or per-typeface data.
    /// </summary>
    public static SKFont Create(SKTypeface typeface)
    {
        return Create(typeface, 12f);
    }
}
