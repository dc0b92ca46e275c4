using Lornetec.Bind.Text;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.PixelFormats;
using SixLabors.ImageSharp.Processing;
using UglyToad.PdfPig;
using UglyToad.PdfPig.Content;
using UglyToad.PdfPig.Tokens;

namespace Lornetec.Bind.Pdf;

/// PDF backend: images with quad + D-hash, for cross-revision image edits.
public static class ImageFingerprints
{
    public static IReadOnlyList<PlacedImage> Of(Stream pdf)
    {
        // OnPage is lazy; AddRange drains it before the document is disposed.
        using var doc = PdfDocument.Open(pdf);
        var e = new List<PlacedImage>();
        for (var p = 1; p <= doc.NumberOfPages; p++)
            e.AddRange(OnPage(doc.GetPage(p)).Select(i => i.Img));
        return e;
    }

    /// Pairs each fingerprint with whether it's an inline image (BI/EI),
    /// which has no Resources entry for any consumer to reference.
    internal static IEnumerable<(PlacedImage Img, bool IsInline)> OnPage(Page page)
    {
        var ps = PageSpace.Of(page);
        foreach (var i in page.GetImages())
        {
            // Raw stream bytes (TryGetPng's PNG recode shifts block boundaries).
            var q = i.BoundingBox;
            // Corners run bottom-left, bottom-right, top-right, top-left, mapped into user space.
            var quad = new Quad(ps.ToUser(q.BottomLeft), ps.ToUser(q.BottomRight),
                ps.ToUser(q.TopRight), ps.ToUser(q.TopLeft));
            yield return (new PlacedImage(page.Number, ImageHashes.Of(i.RawMemory.Span),
                DHashOf(i), quad), i.IsInlineImage);
        }
    }

    /// dHash on a 64-bit grid (9x8 grayscale, adjacent-pixel comparison).
    public static ulong DHash(byte[] encoded)
    {
        using var x = Image.Load<L8>(encoded);
        return DHash(x);
    }

    /// dHash core: deterministic in the pixels, so one grid covers both decode
    /// routes below.
    private static ulong DHash(Image<L8> x)
    {
        // Nine columns give eight comparisons per row: 8 rows x 8 = 64 bits. This resizes the
        // caller's image in place.
        x.Mutate(p => p.Resize(9, 8));
        ulong h = 0;
        for (var y = 0; y < 8; y++)for (var c = 0; c < 8; c++)
                h = (h << 1) | (x[c, y].PackedValue > x[c + 1, y].PackedValue ? 1UL : 0);
        return h;
    }

    /// dHash of an image's greyscale, or 0 when it can't be decoded.
    private static ulong DHashOf(IPdfImage image)
    {
        using var g = Greyscale(image);
        // A uniform image also hashes to 0, so 0 alone does not mean undecodable.
        return g is null ? 0 : DHash(g);
    }

    /// Greyscale of an image's coded bytes: PNG bytes re-read through ImageSharp
    /// when PdfPig can produce them, otherwise the raw stream read directly when
    /// it is a JPEG (DCTDecode), null when neither works.
    internal static Image<L8>? Greyscale(IPdfImage image)
    {
        try
        {
            if (image.TryGetPng(out var png))
                return Image.Load<L8>(png);
            // Raw streams under other filters hold bare samples with no header that ImageSharp
            // could read.
            if (!HasSelfDescribingRawImage(image)) return null;
            var raw = image.RawMemory;
            return Image.Load<L8>(raw.Span);
        }
        catch (Exception e) when (e is ImageFormatException or InvalidOperationException or ArgumentException)
        {
            return null; // corrupt or unsupported stream: no fingerprint
        }
    }

    /// True when DCTDecode is the image's only filter, so the raw stream is a JPEG.
    private static bool HasSelfDescribingRawImage(IPdfImage image)
    {
        if (!image.ImageDictionary.TryGet(NameToken.Filter, out var raw)) return false;
        if (raw is NameToken { Data: "DCTDecode" }) return true;
        // DCTDecode chained with another filter leaves raw bytes that are not a JPEG.
        return raw is ArrayToken arr && arr.Data.Count == 1
            && arr.Data[0] is NameToken { Data: "DCTDecode" };
    }
}
