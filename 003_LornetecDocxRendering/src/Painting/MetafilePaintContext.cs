using Lornetec.Metafile.Abstractions;

namespace Lornetec.Docx.Rendering.Painting;

/// <summary>The render services a placeable metafile draws through — the retained font set and the
/// glyph census it records into.</summary>
internal sealed record MetafilePaintContext(IMetafileFonts Fonts, GlyphPaintCensus Census);
