using SkiaSharp;

namespace Lornetec.Metafile.Abstractions;

/// <summary>Resolves the typefaces a metafile's text records name.</summary>
internal interface IMetafileFonts
{
    /// <summary>
    /// The face to draw <paramref name="codepoint"/> with, for a logical font of the given face
    /// name, weight (400 normal, 700 bold), slant and charset; a codepoint of 0 or less asks for
    /// the face alone. Null when nothing can be resolved.
    /// </summary>
    SKTypeface? Resolve(string face, int weight, bool italic, MetafileCharset charset, int codepoint);

    /// <summary>The face the given glyphs of <paramref name="face"/> are finally inked with.</summary>
    SKTypeface InkFace(SKTypeface face, ReadOnlySpan<ushort> glyphs);
}
