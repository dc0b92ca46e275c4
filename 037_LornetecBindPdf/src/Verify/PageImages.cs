namespace Lornetec.Bind.Pdf.Verify;

using Lornetec.Bind.Text;
using UglyToad.PdfPig;
using UglyToad.PdfPig.Content;
using UglyToad.PdfPig.Core;
using UglyToad.PdfPig.Filters;
using UglyToad.PdfPig.Tokens;
using PdfPoint = Lornetec.Bind.Text.PdfPoint;

/// <summary>The images a page's renderer drew, from the same graphics state that put their letters where they printed.</summary>
internal static class PageImages
{
    /// <summary>Every image the walk recognised, quad first, with what it needs to render and whether they all did.</summary>
    public static List<PlacedImage> Read(PdfDocument doc, int page, out bool complete)
    {
        LetterMap Map;
        // A refused walk yields no images and marks the page incomplete.
        try { Map = LetterMaps.Walk(doc, page); }
        catch (RefusedException)
        {
            complete = false;
            return [];
        }

        complete = true;
        List<PlacedImage> Placed = [];
        foreach (MappedImage Image in Map.Images)
        {
            (DictionaryToken? Dict, byte[] Bytes) = Image.Inline is { } Inline
                ? (InlineImages.Expanded(Inline.ImageDictionary,
                    Image.InlineColorSpace is { } C ? ImageRedaction.Resolve(doc, C, 0, false) : null), Inline.RawMemory.ToArray())
                : Image.XObject is { } Reference
                    && doc.Structure.GetObject(Reference).Data is StreamToken Stream
                        ? (Stream.StreamDictionary, Stream.Data.ToArray())
                        : ((DictionaryToken?, byte[]))(null, []);

            // An image that did not come out is "could not read it here", not "absent".
            if (Dict is null) { complete = false; continue; }

            // The image matrix maps the unit square onto the page, so its four corners are the
            // image's quad.
            Quad Quad = Image.UnitToUser.UnitSquare();
            int W = Number(Dict, "Width", "W"), H = Number(Dict, "Height", "H");
            // The coarser of the two axes sets the pixel size. Example: edges 100 and 50 long at
            // 200×50 pixels give max(0.5, 1) = 1.
            float Pixel = Math.Max(Length(Quad.P0, Quad.P1) / Math.Max(1, W),
                Length(Quad.P0, Quad.P3) / Math.Max(1, H));
            // A DCT image reaches eight pixels, one 8×8 DCT block. The XObject reference is kept
            // only for images that are not inline.
            Placed.Add(new(Quad, Bytes, Pixel,
                IsDct(Dict) ? 8 * Pixel : Pixel, W, H, Dict, Image.UnitToUser, Image.Inline is null ? Image.XObject : null));
        }
        return Placed;
    }

    /// <summary>Opens a document whose unsupported filters hand their bytes through unchanged.</summary>
    public static PdfDocument OpenLenient(string path) => PdfDocument.Open(path,
        new() { FilterProvider = Lenient.Instance });

    /// <summary>Every image PdfPig's own page parse returns, and whether the page read at all.</summary>
    public static List<PlacedImage> ReadIndependently(PdfDocument doc, int page, out bool complete)
    {
        List<PlacedImage> Images = [];
        // Any failure other than cancellation or running out of memory marks the page incomplete.
        // The images gathered before it are still returned.
        complete = true;
        try
        {
            Page Pdf = doc.GetPage(page);
            TransformationMatrix Ctm = VerifyGeometry.ToUser(Pdf);
            foreach (IPdfImage Image in Pdf.GetImages())
            {
                Quad Quad = VerifyGeometry.CornersToUser(Ctm, Image.BoundingBox);
                float Pixel = Math.Max(Length(Quad.P0, Quad.P1) / Math.Max(1, Image.WidthInSamples),
                    Length(Quad.P0, Quad.P3) / Math.Max(1, Image.HeightInSamples));
                // This parse gives only a bounding box, so there is no image matrix to keep.
                Images.Add(new(Quad, Image.RawMemory.ToArray(), Pixel,
                    IsDct(Image.ImageDictionary) ? 8 * Pixel : Pixel, Image.WidthInSamples, Image.HeightInSamples,
                    Image.ImageDictionary, default, default));
            }
        }
        catch (Exception Exception) when (Exception is not (OperationCanceledException or OutOfMemoryException))
        {
            complete = false;
        }
        return Images;
    }

    static float Length(PdfPoint A, PdfPoint B) => MathF.Sqrt((B.X - A.X) * (B.X - A.X) + ((B.Y - A.Y) * (B.Y - A.Y)));

    /// <summary>
    /// Inline images use the short keys. A missing or non-numeric entry counts as 1, so the
    /// divisions above never divide by zero.
    /// </summary>
    static int Number(DictionaryToken D, string LongName, string ShortName)
        => (D.Data.GetValueOrDefault(LongName) ?? D.Data.GetValueOrDefault(ShortName)) is NumericToken N ? N.Int : 1;

    /// <summary>Whether the image's filter is DCT.</summary>
    internal static bool IsDct(DictionaryToken dict) => (dict.Data.GetValueOrDefault("Filter")
        ?? dict.Data.GetValueOrDefault("F")) switch
    {
        NameToken { Data: "DCTDecode" or "DCT" } => true,
        ArrayToken { Data: var A } => A.OfType<NameToken>().Any(n => n.Data is "DCTDecode" or "DCT"),
        _ => false,
    };

    /// <summary>
    /// Takes each filter from <c>BindFilterProvider</c>, and where that provider does not support
    /// a filter, passes the stream's bytes through unchanged instead.
    /// </summary>
    sealed class Lenient : IFilterProvider
    {
        public static Lenient Instance { get; } = new();

        static readonly IFilter KnownFormat = new PassBytesUnchanged();

        /// <summary>
        /// Non-name entries in a filter array are dropped, and a stream with no filter gets an
        /// empty chain.
        /// </summary>
        public IReadOnlyList<IFilter> GetFilters(DictionaryToken dict) => GetNamedFilters((dict.Data.GetValueOrDefault("Filter")
            ?? dict.Data.GetValueOrDefault("F")) switch
        {
            NameToken Filter => [Filter],
            ArrayToken Filters => [.. Filters.Data.OfType<NameToken>()],
            _ => [],
        });

        public IReadOnlyList<IFilter> GetNamedFilters(IReadOnlyList<NameToken> names)
            => [.. names.Select(Refuse)];

        public IReadOnlyList<IFilter> GetAllFilters() => BindFilterProvider.Instance.GetAllFilters();

        /// <summary>
        /// Only an unsupported filter falls back to pass-through. Any other failure from the
        /// provider still propagates.
        /// </summary>
        static IFilter Refuse(NameToken Named)
        {
            try { return BindFilterProvider.Instance.GetNamedFilters([Named])[0]; }
            catch (NotSupportedException) { return KnownFormat; }
        }

        sealed class PassBytesUnchanged : IFilter
        {
            public bool IsSupported => true;
            /// <summary>
            /// Returns its input, so any later filter in the chain receives the still-encoded
            /// bytes.
            /// </summary>
            public Memory<byte> Decode(Memory<byte> Input, DictionaryToken Dict, IFilterProvider Filters, int Index) => Input;
        }
    }
}
