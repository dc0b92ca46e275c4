namespace Lornetec.Bind.Pdf;

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Lornetec.Bind.Text;
using Lornetec.PDF.Qpdf;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.Formats.Jpeg;
using SixLabors.ImageSharp.PixelFormats;

/// <summary>
/// Encodes image samples for output. Samples from a DCT source with 8 bits per component and
/// one or three components are re-encoded as JPEG. Everything else is Flate-compressed.
/// </summary>
internal static class ImageEncoder
{
    /// <summary>Edge length of a JPEG block in pixels.</summary>
    public const int JpegBlock = 8;

    public static (byte[] Data, string Filter) Encode(
        ImageSamples s,
        bool dctSource,
        byte[] sourceBytes)
    {
        const string flate = "/FlateDecode";

        if (dctSource && s.Bpc == 8 && s.Comps is 1 or 3)
        {
            // Quality is the source's plus 15, capped at 95: a source at 80 gives 95, and an
            // unreadable source at 75 gives 90.
            var quality = Math.Min(95, SourceQuality(sourceBytes) + 15);
            // A null result falls through to Flate, so the output is never left without data.
            if (TryEncodeJpeg(s, quality) is { } bytes)
                return (bytes, "/DCTDecode");
        }

        return (
            PdfFilters.Encode(s.Data, [flate]),
            flate
        );
    }

    static int SourceQuality(byte[] bytes)
    {
        try
        {
            var q = Image.Identify(bytes).Metadata.GetJpegMetadata().Quality;
            // A quality of 0 or less is read as not reported and treated as 75.
            return q > 0 ? q : 75;
        }
        catch (Exception ex) when (ex is not OutOfMemoryException)
        {
            return 75;
        }
    }

    /// <summary>Encode samples as a JPEG: luminance for 1 component, YCbCr 4:4:4 otherwise.</summary>
    static byte[]? TryEncodeJpeg(ImageSamples s, int quality)
    {
        using var ms = new MemoryStream();
        if (s.Comps == 1)
        {
            // Data must hold one byte per pixel, Width × Height in all.
            using var img = Image.LoadPixelData<L8>(s.Data, s.Width, s.Height);
            img.SaveAsJpeg(ms, new JpegEncoder
            {
                Quality = quality,
                ColorType = JpegColorType.Luminance,
            });
        }
        else
        {
            // 4:4:4 keeps chroma at full resolution, so each 8 × 8 block covers the same pixels in
            // every channel.
            using var img = Image.LoadPixelData<Rgb24>(s.Data, s.Width, s.Height);
            img.SaveAsJpeg(ms, new JpegEncoder
            {
                Quality = quality,
                ColorType = JpegColorType.YCbCrRatio444,
            });
        }
        return ms.ToArray();
    }

    /// <summary>Grow each set cell to its whole <paramref name="block"/> × block grid cell.</summary>
    public static bool[] GrowToBlocks(
        bool[] cells, int width, int height, int block, CancellationToken ct)
    {
        // Returns the input array itself, not a copy.
        if (block <= 1)
            return cells;

        var grown = new bool[cells.Length];
        // Blocks are aligned to the image origin; edge blocks may be partial, e.g. width 10 with
        // block 8 gives columns 0–7 and 8–9.
        for (var y = 0; y < height; y += block)
        {
            ct.ThrowIfCancellationRequested();
            for (var x = 0; x < width; x += block)
            {
                var w = Math.Min(width, x + block);
                var h = Math.Min(height, y + block);

                var any = false;
                for (var yy = y; yy < h && !any; yy++)
                    for (var xx = x; xx < w && !any; xx++)
                        any = cells[yy * width + xx];

                if (!any)
                    continue;

                for (var yy = y; yy < h; yy++)
                    for (var xx = x; xx < w; xx++)
                        grown[yy * width + xx] = true;
            }
        }
        return grown;
    }

    /// <summary>
    /// Marks every pixel of a <paramref name="width"/> × <paramref name="height"/> grid
    /// (top-left origin, row-major) that overlaps any of the page-space rectangles.
    /// Unit square → image grid → page. If the image matrix can't be inverted, every pixel is marked.
    /// </summary>
    public static bool[] Cells(
        int width, int height, Affine unitToPage, IEnumerable<Quad> rects, CancellationToken ct)
    {
        var cells = new bool[width * height];
        // An image with no inverse mapping can't be placed, so all of it counts as covered.
        if (unitToPage.Inverse() is not { } unit)
        {
            Array.Fill(cells, true);
            return cells;
        }

        // Unit y runs upward and rows run downward: with width 100 and height 50, unit (0.2, 0.9)
        // lands on pixel (20, 5).
        var pixels = unit.Then(new Affine(width, 0, 0, -height, 0, height));

        foreach (var rect in rects)
        {
            var q = pixels.Apply(rect);
            var corners = new[] { q.P0, q.P1, q.P2, q.P3 };
            // The floor and ceiling keep partly covered pixels; clamping makes rectangles off the
            // image give empty ranges.
            var y0 = Bound(Math.Floor(corners.Min(p => p.Y)), height);
            var y1 = Bound(Math.Ceiling(corners.Max(p => p.Y)), height);
            var x0 = Bound(Math.Floor(corners.Min(p => p.X)), width);
            var x1 = Bound(Math.Ceiling(corners.Max(p => p.X)), width);
            for (var cy = y0; cy < y1; cy++)
            {
                ct.ThrowIfCancellationRequested();

                // The quad's own x-coverage on this scan-line.
                if (Span(corners, cy, cy + 1) is not (var minX, var maxX))
                    continue;

                // Narrow the range from both ends to the pixels that overlap the quad.
                var from = Math.Max(x0, Bound(Math.Floor(minX) - 1, width));
                var to = Math.Min(x1, Bound(Math.Ceiling(maxX) + 1, width));
                // Each end moves inward until its pixel overlaps the quad; if none does, from
                // meets to and the fill below writes nothing.
                while (from < to && !q.Overlaps(Quad.FromRect(from, cy, 1, 1)))
                    from++;
                while (to > from && !q.Overlaps(Quad.FromRect(to - 1, cy, 1, 1)))
                    to--;

                cells.AsSpan(cy * width + from, to - from).Fill(true);
            }
        }
        return cells;
    }

    /// <summary>The image-space bounding box of the cells under a page-space quad.</summary>
    public static (int X, int Y, int W, int H) Bounding(
        int width, int height, Affine unitToPage, Quad box)
    {
        if (unitToPage.Inverse() is not { } unit)
            return (0, 0, width, height);

        var c = unit.Then(new Affine(width, 0, 0, -height, 0, height)).Apply(box);
        var pts = new[] { c.P0, c.P1, c.P2, c.P3 };
        var x0 = Bound(Math.Floor(pts.Min(p => p.X)), width);
        var x1 = Bound(Math.Ceiling(pts.Max(p => p.X)), width);
        var y0 = Bound(Math.Floor(pts.Min(p => p.Y)), height);
        var y1 = Bound(Math.Ceiling(pts.Max(p => p.Y)), height);
        // An empty or off-image box gives (0, 0, 0, 0), not a zero-size box at an offset.
        return x1 > x0 && y1 > y0 ? (x0, y0, x1 - x0, y1 - y0) : (0, 0, 0, 0);
    }

    /// <summary>Cut a window out of a full-image cell grid, rows top to bottom.</summary>
    public static bool[] Crop(bool[] cells, int width, int x0, int y0, int w, int h)
    {
        // The window must lie inside the image, or the span slice throws.
        var crop = new bool[w * h];
        for (var y = 0; y < h; y++)
            cells.AsSpan((y0 + y) * width + x0, w).CopyTo(crop.AsSpan(y * w));
        return crop;
    }

    /// <summary>Map a cropped window's unit square into the full image's unit square.
    /// Image rows are top-down, so the y offset is measured from the window's bottom edge.</summary>
    public static Affine CropMatrix(int width, int height, int x0, int y0, int w, int h)
        => new(
            (double)w / width, 0, 0,
            (double)h / height,
            (double)x0 / width,
            1d - (double)(y0 + h) / height
        );

    /// <summary>
    /// Callers pass floored or ceiled values, so the cast after clamping drops no fraction.
    /// </summary>
    static int Bound(double value, int size)
        => (int)Math.Clamp(value, 0, size);

    /// <summary>The leftmost and rightmost x of a polygon within the band
    /// y0 ≤ y ≤ y1, or null where the polygon misses the band.</summary>
    static (double Left, double Right)? Span(PdfPoint[] polygon, double y0, double y1)
    {
        var left = double.PositiveInfinity;
        var right = double.NegativeInfinity;

        static void Add(double x, ref double left, ref double right)
        {
            left = Math.Min(left, x);
            right = Math.Max(right, x);
        }

        for (var edge = 0; edge < polygon.Length; edge++)
        {
            var a = polygon[edge];
            // The last edge wraps back to the first vertex to close the polygon.
            var b = polygon[(edge + 1) % polygon.Length];

            if (a.Y >= y0 && a.Y <= y1)
                Add(a.X, ref left, ref right);

            foreach (var line in new[] { y0, y1 }.AsSpan())
            {
                // Horizontal edges are skipped: they would divide by zero, and their end vertices
                // are already added by the check above.
                if (a.Y == b.Y
                    || line < Math.Min(a.Y, b.Y)
                    || line > Math.Max(a.Y, b.Y))
                    continue;

                // Edge from (0, 0) to (4, 8) meets y = 2 at x = 1.
                Add(a.X + (line - a.Y) * ((double)b.X - a.X) / ((double)b.Y - a.Y), ref left, ref right);
            }
        }

        // With nothing added, left stays at +∞ above right, which signals a miss.
        return left <= right ? (left, right) : null;
    }
}
