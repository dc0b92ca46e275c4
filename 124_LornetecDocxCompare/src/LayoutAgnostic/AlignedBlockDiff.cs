using System;
using System.Collections.Generic;
using System.Linq;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.PixelFormats;
using SixLabors.ImageSharp.Processing;

namespace Lornetec.Docx.Compare.LayoutAgnostic;

/// <summary>
/// Decides whether an inserted or deleted whole block is really a shifted copy of a block on the other side, by
/// scoring the rendered images of both blocks at whole-pixel alignments.
/// </summary>
internal static class AlignedBlockDiff
{
    /// <summary>
    /// A block below this on either axis is a background sliver or a thin rule, not prose.
    /// </summary>
    public const int MinDimension = 24;

    /// <summary>
    /// The best whole-pixel alignment must score at most this, in mean absolute grayscale difference, to pair the blocks.
    /// </summary>
    public const double AcceptScore = 10;

    /// <summary>
    /// The runner-up alignment must score at least this, so that the best one is well separated from it.
    /// </summary>
    public const double AmbiguityScore = 20;

    public static bool IsEligible(int croppedWidth, int croppedHeight) =>
        System.Math.Min(croppedWidth, croppedHeight) >= MinDimension;

    /// <summary>
    /// Whether two crops' dimensions agree closely enough to be the same block: within 4 pixels or 5% on each axis.
    /// </summary>
    public static bool DimsCompatible(int widthA, int heightA, int widthB, int heightB) =>
        AcceptableDimensionDifference(widthA, widthB) && AcceptableDimensionDifference(heightA, heightB);

    /// <summary>
    /// The tolerance is the larger of 4 px and 5% of the larger side, for example 100 against 104
    /// is accepted and 200 against 211 is rejected.
    /// </summary>
    private static bool AcceptableDimensionDifference(int a, int b) => System.Math.Abs(a - b) <= System.Math.Max(4, 0.05 * System.Math.Max(a, b));

    /// <summary>
    /// Pairs sides only when the best candidate is sufficiently similar - see AcceptScore - and well separated from
    /// the runner-up - see AmbiguityScore.
    /// </summary>
    public static bool Accept(double best, double secondBest) =>
        best <= AcceptScore && secondBest >= AmbiguityScore;

    internal sealed class GrayRaster
    {
        public readonly byte[] Pixels;
        public readonly int Width;
        public readonly int Height;

        private GrayRaster(byte[] pixels, int width, int height)
        {
            Pixels = pixels;
            Width = width;
            Height = height;
        }

        /// <summary>
        /// Decodes an image, flattens and crops it as PerceptualImageHash does, then converts it to the grayscale raster
        /// the alignment search works over. Null when the image cannot be decoded or its crop is under MinDimension.
        /// </summary>
        public static GrayRaster TryLoad(byte[] imageBytes, Color background)
        {
            try
            {
                using var full = Image.Load<Rgba32>(imageBytes);
                PerceptualImageHash.FlattenAndCrop(full, background);
                // The check runs after the crop, so a large image with a thin content area is
                // still rejected.
                if (!IsEligible(full.Width, full.Height))
                {
                    return null;
                }

                // After grayscale R, G and B are equal, so the red channel alone gives the gray
                // level.
                full.Mutate(ctx => ctx.Grayscale());
                var pixels = new byte[full.Width * full.Height];
                for (var y = 0; y < full.Height; y++)
                {
                    for (var x = 0; x < full.Width; x++)
                    {
                        pixels[(y * full.Width) + x] = full[x, y].R;
                    }
                }

                return new GrayRaster(pixels, full.Width, full.Height);
            }
            catch (SixLabors.ImageSharp.UnknownImageFormatException)
            {
                return null;
            }
            catch (SixLabors.ImageSharp.InvalidImageContentException)
            {
                return null;
            }
            catch (NotSupportedException)
            {
                return null;
            }
        }
        public GrayRaster Downscale(int factor)
        {
            // Integer division drops the right and bottom remainder of fewer than factor pixels,
            // and the clamp to 1 keeps a tiny raster from becoming empty.
            var width = System.Math.Max(1, Width / factor);
            var height = System.Math.Max(1, Height / factor);
            var pixels = new byte[width * height];
            for (var y = 0; y < height; y++)
            {
                for (var x = 0; x < width; x++)
                {
                    long sum = 0;
                    for (var dy = y * factor; dy < (y + 1) * factor; dy++)
                    {
                        for (var dx = x * factor; dx < (x + 1) * factor; dx++)
                        {
                            sum += Pixels[dy * Width + dx];
                        }
                    }

                    // A plain box mean over factor by factor source pixels; the sum fits easily in
                    // a long.
                    pixels[y * width + x] = (byte)(sum / (factor * factor));
                }
            }

            return new GrayRaster(pixels, width, height);
        }
    }

    /// <summary>
    /// The best whole-pixel alignment's score in absolute grayscale difference: every offset within a bounded window is
    /// ranked by a coarse 4-stride mean, and the five best are rescored by ExactScoreAt; the lowest of those is returned.
    /// Large rasters are downscaled first.
    /// </summary>
    public static double Score(GrayRaster a, GrayRaster b)
    {
        // The factor is chosen from the larger raster and applied to both, so their pixel scales
        // stay the same.
        var factor = DownscaleFactor(System.Math.Max(a.Width * a.Height, b.Width * b.Height));

        if (factor > 1)
        {
            a = a.Downscale(factor);
            b = b.Downscale(factor);
        }

        // The search radius is the dimension gap plus 2, clamped to 10–20; for example a gap of 3
        // gives 5, raised to 10, which is 21 by 21 = 441 offsets.
        var bound = System.Math.Clamp(
            System.Math.Max(System.Math.Abs(a.Width - b.Width), System.Math.Abs(a.Height - b.Height)) + 2,
            10,
            20);

        var approxRank = new List<(double Score, int Dx, int Dy)>();
        for (var dy = -bound; dy <= bound; dy++)
        {
            for (var dx = -bound; dx <= bound; dx++)
            {
                var s = ApproxScoreAt(a, b, dx, dy);
                // Offsets whose overlap is under MinDimension are left out instead of scored.
                if (s < double.MaxValue)
                {
                    approxRank.Add((s, dx, dy));
                }
            }
        }

        if (approxRank.Count == 0)
        {
            // No usable overlap at any offset yields MaxValue, which Accept always rejects.
            return double.MaxValue;
        }

        // The coarse pass only ranks the offsets; the final score always comes from the exact pass
        // on the top five.
        return approxRank.OrderBy(c => c.Score).Take(5).Min(c => ExactScoreAt(a, b, c.Dx, c.Dy));
    }

    private static int DownscaleFactor(int pixelCount)
    {
        var factor = 1;
        // Grows until the downscaled area is at most 4 million pixels, for example 10 million
        // needs factor 2, giving 2.5 million.
        while (pixelCount / (factor * factor) > 4_000_000)
        {
            factor++;
        }

        return factor;
    }

    private static double ApproxScoreAt(GrayRaster a, GrayRaster b, int dx, int dy)
    {
        var (ax, ay, bx, by, w, h) = OverlapPerspective(a, b, dx, dy);
        // Too small an overlap would give a noisy mean from few samples, so it never wins the
        // ranking.
        if (w < MinDimension || h < MinDimension)
        {
            return double.MaxValue;
        }

        long sum = 0;
        long n = 0;
        for (var y = 0; y < h; y += 4)
        {
            for (var x = 0; x < w; x += 4)
            {
                // Samples every fourth pixel on both axes, about a sixteenth of the work of the
                // exact pass.
                sum += System.Math.Abs(a.Pixels[(ay + y) * a.Width + ax + x] - b.Pixels[(by + y) * b.Width + bx + x]);
                n++;
            }
        }

        return (double)sum / n;
    }

    /// <summary>
    /// The exact counterpart to ApproxScoreAt: every pixel of the overlap, scored as the highest mean absolute difference
    /// of any 16px block with at least 64 pixels, so that a localised difference is not averaged away.
    /// </summary>
    private static double ExactScoreAt(GrayRaster a, GrayRaster b, int dx, int dy)
    {
        var (ax, ay, bx, by, w, h) = OverlapPerspective(a, b, dx, dy);

        const int block = 16;
        double worst = 0;
        for (var y = 0; y < h; y += block)
        {
            for (var x = 0; x < w; x += block)
            {
                var cols = System.Math.Min(block, w - x);
                var rows = System.Math.Min(block, h - y);
                // Edge blocks under 64 pixels, such as 16 by 3, are skipped so a thin remainder
                // cannot dominate the worst block score.
                if (rows * cols >= 64)
                {
                    long blockSum = 0;
                    for (var cy = y; cy < y + rows; cy++)
                    {
                        for (var cx = x; cx < x + cols; cx++)
                        {
                            blockSum += System.Math.Abs(a.Pixels[(ay + cy) * a.Width + ax + cx] - b.Pixels[(by + cy) * b.Width + bx + cx]);
                        }
                    }

                    // The maximum over blocks is kept rather than the mean, so one differing word
                    // shows up in full.
                    worst = System.Math.Max(worst, (double)blockSum / (rows * cols));
                }
            }
        }

        return worst;
    }

    /// <summary>
    /// A positive dx or dy shifts the start in a, a negative one the start in b; w and h are the
    /// shared overlap and can be zero or negative when nothing overlaps.
    /// </summary>
    private static (int ax, int ay, int bx, int by, int w, int h) OverlapPerspective(GrayRaster a, GrayRaster b, int dx, int dy)
    {
        var ax = System.Math.Max(0, dx);
        var ay = System.Math.Max(0, dy);
        var bx = System.Math.Max(0, -dx);
        var by = System.Math.Max(0, -dy);
        var w = System.Math.Min(a.Width - ax, b.Width - bx);
        var h = System.Math.Min(a.Height - ay, b.Height - by);
        return (ax, ay, bx, by, w, h);
    }
}
