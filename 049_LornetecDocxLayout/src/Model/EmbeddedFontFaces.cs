/*
 * Picks the embedded font bytes for a requested face style, and falls back through a fixed order
 * for each style when that exact face is missing. Resolve walks the order from GetFallbackOrder
 * and returns the first face found in Faces, paired with the style it actually found.
 */
namespace Lornetec.Docx.Layout.Model;

internal sealed record EmbeddedFontFaces
{
    public required string Family { get; init; }

    public required IReadOnlyDictionary<FontFaceStyle, byte[]> Faces { get; init; }

    /// <summary>
    /// Returns null only when Faces holds none of the four listed styles; e.g. asking for Bold when
    /// only Italic is present returns the Italic bytes tagged Italic.
    /// </summary>
    public (byte[] Bytes, FontFaceStyle Style)? Resolve(FontFaceStyle style)
    {
        foreach (var candidate in GetFallbackOrder(style))
        {
            if (Faces.TryGetValue(candidate, out var bytes))
            {
                return (bytes, candidate);
            }
        }

        return null;
    }

    /// <summary>
    /// Any style other than Bold, Italic or BoldItalic is resolved as Regular.
    /// </summary>
    private static FontFaceStyle[] GetFallbackOrder(FontFaceStyle style) =>
        style switch
        {
            FontFaceStyle.Bold =>
            [
                FontFaceStyle.Bold,
                FontFaceStyle.Regular,
                FontFaceStyle.BoldItalic,
                FontFaceStyle.Italic
            ],
            FontFaceStyle.Italic =>
            [
                FontFaceStyle.Italic,
                FontFaceStyle.Regular,
                FontFaceStyle.BoldItalic,
                FontFaceStyle.Bold
            ],
            FontFaceStyle.BoldItalic =>
            [
                FontFaceStyle.BoldItalic,
                FontFaceStyle.Italic,
                FontFaceStyle.Bold,
                FontFaceStyle.Regular
            ],
            _ =>
            [
                FontFaceStyle.Regular,
                FontFaceStyle.Bold,
                FontFaceStyle.Italic,
                FontFaceStyle.BoldItalic
            ]
        };
}
