namespace Lornetec.Bind.Pdf.Verify;

using UglyToad.PdfPig.Tokens;

internal sealed partial record PlacedImage
{
    /// <summary>
    /// Whether the image is drawn through a transparency: a soft mask, a stencil or colour-key
    /// /Mask, or as an image mask that paints only where its bits say.
    /// </summary>
    public bool Transparency =>
        Dict.ContainsKey(NameToken.Smask) || Dict.ContainsKey(NameToken.Mask) || ImageCodec.IsImageMask(Dict);

    /// <summary>
    /// The filter-decoded samples, so two encodings of one picture compare equal; an image the
    /// codec cannot decode is compared by its stream bytes as they are.
    /// </summary>
    private static byte[] ImagePixels(DictionaryToken dict, byte[] bytes) =>
        ImageCodec.Decode(dict, bytes)?.Data ?? bytes;
}
