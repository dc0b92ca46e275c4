namespace Lornetec.Docx.Rendering.Painting;

// Painting state handed between the renderers and their painting passes.

/// <summary>Counts of what was painted, used to report pages that painted no glyphs.</summary>
internal sealed class GlyphPaintCensus
{
}

/// <summary>The device pixel grid of a page that positions and dash units snap to.</summary>
internal sealed class PageDeviceGrid
{
}

/// <summary>Settings that apply to every painting pass of one render.</summary>
internal sealed class PaintSettings
{
}

/// <summary>Decoded raster images embedded in a metafile.</summary>
internal sealed class MetafileImageCache
{
}
