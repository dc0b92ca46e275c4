namespace Lornetec.Docx.Layout.Fonts;

/// <summary>
/// Package-wide font settings shared by the measurer and the rasterizer.
/// </summary>
internal static class ConfigData
{
    /// <summary>
    /// How <see cref="SkFontFactory"/> configures fonts: negative = no subpixel positioning and
    /// slight hinting; 0 = subpixel positioning with subpixel-AA edging; 2 = aliased; any other
    /// positive = subpixel positioning, no hinting, antialiased. 1 keeps glyph advances unhinted
    /// (linear), so measured widths do not depend on hinting at each size.
    /// </summary>
    public const int PackageTextRenderGeometryRuleIdentity = 1;
}
