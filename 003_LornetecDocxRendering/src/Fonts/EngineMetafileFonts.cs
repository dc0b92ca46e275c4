/*
 * Resolves metafile font requests to Skia typefaces through the font environment, caching one
 * typeface per face, bold flag, italic flag and charset, and passes drawn glyphs to the subset
 * session.
 */
using SkiaSharp;
using Lornetec.Docx.Layout.Fonts;
using Lornetec.Metafile.Abstractions;

namespace Lornetec.Docx.Rendering.Fonts;

internal sealed class EngineMetafileFonts : IMetafileFonts
{
    private readonly IFontEnvironment fonts;
    private readonly FontSubsetSession subsets;
    private readonly Dictionary<(string face, bool bold, bool italic, int charset), SKTypeface> resolved =
        [];

    public EngineMetafileFonts(IFontEnvironment fonts, FontSubsetSession subsets)
    {
        this.fonts = fonts;
        this.subsets = subsets;
    }

    public SKTypeface? Resolve(string face, int weight, bool italic, MetafileCharset charset, int codepoint)
    {
        // Weight counts as bold at 700 or more, so weights 700 and 900 share one cache entry and
        // 600 shares the regular one.
        var key = (face, weight >= 700, italic, (int)charset);
        if (!resolved.TryGetValue(key, out var tf))
        {
            tf = FontFaces.Resolve(fonts, face, bold: key.Item2, italic);
            resolved[key] = tf;
        }

        return tf;
    }

    /// <summary>
    /// The session records these glyphs and returns its repacked face once one is built, else the
    /// original.
    /// </summary>
    public SKTypeface InkFace(SKTypeface face, ReadOnlySpan<ushort> glyphs) => subsets.Resolve(face, glyphs);
}
