using System;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.PixelFormats;
using SixLabors.ImageSharp.Processing;
using UglyToad.PdfPig.Annotations;
using UglyToad.PdfPig.Content;
using UglyToad.PdfPig.Graphics;
using UglyToad.PdfPig.Graphics.Colors;

namespace Lornetec.Bind.Pdf;

/// <summary>
/// Detects PDF pages that carry no visible ink.
/// </summary>
internal static class BlankPage
{
    /// <summary>
    /// Operationally blank iff the page has
    ///   (a) no non-clipping path filled or stroked in anything other
    ///       than white (≥ 0.99 in R/G/B), and
    ///   (b) only images that decode and are near-uniformly blank, and
    ///   (c) no annotation with a normal appearance that is neither
    ///       hidden nor marked no-view.
    ///
    /// "Near-uniformly blank" = after a 4x box-downscale the image has
    /// no pixel darker than 0.88 grey (L8 224). A pure white fill --
    /// whether as a content path or as an image -- has no visible ink
    /// and counts as blank along with an empty page.
    /// </summary>
    public static bool Is(Page page)
    {
        // All is true for an empty path list, so a page with no paths passes. Clipping paths are
        // skipped whatever their colours.
        bool vectorClear = System.Linq.Enumerable.All(page.Paths, p =>
            p.IsClipping || (
                (!p.IsFilled || IsWhiteish(p.FillColor))
                && (!p.IsStroked || IsWhiteish(p.StrokeColor))));

        bool imagesClear = System.Linq.Enumerable.All(page.GetImages(), img =>
        {
            // HasInk downsizes this image in place, and the using disposes it before the next
            // image is tested.
            using var grey = ImageFingerprints.Greyscale(img);
            // An image that fails to decode (null) counts as ink, so the page is not blank.
            return grey is not null && !HasInk(grey);
        });

        // A visible annotation with a rendered appearance is decisively
        // not blank.
        bool hasFormWidget = System.Linq.Enumerable.Any(page.GetAnnotations(), a =>
            a.HasNormalAppearance
            && !a.Flags.HasFlag(AnnotationFlags.Hidden)
            && !a.Flags.HasFlag(AnnotationFlags.NoView));

        return vectorClear && imagesClear && !hasFormWidget;
    }

    private static bool IsWhiteish(IColor? c)
    {
        // A missing colour or a pattern is never tested as RGB, so it always counts as ink.
        if (c is null || c.ColorSpace == ColorSpace.Pattern)
        {
            return false;
        }
        var (r, g, b) = c.ToRGBValues();
        return r >= 0.99 && g >= 0.99 && b >= 0.99;
    }

    // Any pixel darker than L8 224 (0.88 grey) is real ink.
    // 4x box-downscale smooths JPEG noise and hairlines before the
    // threshold test.
    private static bool HasInk(Image<L8> image)
    {
        // The Box resampler averages all 16 source pixels per output
        // cell.
        image.Mutate(x => x.Resize(
            width: Math.Max(1, image.Width / 4),
            height: Math.Max(1, image.Height / 4),
            sampler: KnownResamplers.Box));

        // After the resize, a side shorter than 4 px becomes 1 px, so 3x10 turns into 1x2.
        bool ink = false;
        image.ProcessPixelRows(rows =>
        {
            // break exits only the inner loop, and the !ink test ends the outer one.
            for (int y = 0; y < rows.Height && !ink; y++)
            {
                var row = rows.GetRowSpan(y);
                for (int x = 0; x < row.Length; x++)
                {
                    if (row[x].PackedValue < 224)
                    {
                        // Darker than the 0.88 grey threshold.
                        ink = true;
                        break;
                    }
                }
            }
        });
        return ink;
    }
}
