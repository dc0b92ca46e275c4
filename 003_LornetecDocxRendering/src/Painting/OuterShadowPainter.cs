/*
 * Paints an outer shadow in three steps. First the destination is clipped to the page and to the
 * shadow's source rectangle. RealizedShadowRect then pads that silhouette right and down into the
 * shadow rectangle. Draw fills a downscaled intermediate surface with nested squares and rings
 * around the shadow offset, then stretches the surface back over that rectangle.
 * RealizedShadowColor quantizes the color and turns the fractional alpha into the byte that the
 * fills start from.
 */
using Lornetec.Docx.Layout.Model;
using SkiaSharp;

namespace Lornetec.Docx.Rendering.Painting;

/// <summary>
/// The DrawingML <c>a:outerShdw</c> paint: a blur of the shape's silhouette composited at
/// <see cref="PictureOuterShadow.Alpha"/>.
/// </summary>
internal static class OuterShadowPainter
{
    /// <summary>
    /// Added to all four edges of each square in Draw, so it moves each square right and down by
    /// this amount without resizing it.
    /// </summary>
    private const double BoxGrowthExtraPt = 0.045;

    private static readonly (double Requested, double Realized)[] Breakpoints =
    [
        (1.333, 2d),
        (2d, 3d),
        (2.667, 3d),
        (3.333, 4d),
        (4d, 5d),
        (5.249, 6d),
        (5.333, 6d),
        (5.774, 7d),
        (6.667, 7d),
        (8d, 9d),
        (9.333, 10d),
        (10.667, 12d),
        (12d, 13d),
        (13.333, 14d),
        (16d, 17d),
        (18.667, 20d),
        (20d, 21d),
        (21.333, 23d),
        (24d, 25d),
        (26.667, 28d),
        (29.333, 31d),
        (30.667, 32d),
        (34.667, 37d),
        (37.333, 40d),
        (40d, 43d),
        (48d, 51d),
        (53.333, 57d),
        (64d, 68d),
        (76d, 81d),
    ];

    public static void Draw(SKCanvas canvas, PictureOuterShadow shadow, SKRect destination, PageClamp page)
    {
        if (shadow.Alpha <= 0)
            return;

        var source = shadow.SourceRect;
        var silhouette = new SKRect(
            destination.Left,
            destination.Top,
            destination.Right,
            destination.Bottom);
        silhouette = SKRect.Intersect(silhouette, page.Bounds);
        // Source fractions scale the destination: with destination left 100, width 200 and source
        // left 0.1, the silhouette's left edge becomes 100 + 0.1 * 200 = 120.
        silhouette = SKRect.Intersect(silhouette, new SKRect(
            (float)(destination.Left + source.Left * destination.Width),
            (float)(destination.Top + source.Top * destination.Height),
            (float)(destination.Left + source.Right * destination.Width),
            (float)(destination.Top + source.Bottom * destination.Height)));

        // A null or empty rect ends the paint with nothing drawn; a zero-height silhouette
        // produces an empty one.
        if (RealizedShadowRect(silhouette, shadow.BlurRadius) is not { IsEmpty: false } shadowRect)
            return;

        var cell = ShadowCell96(shadow.BlurRadius);
        var (r, g, b, alpha) = RealizedShadowColor(shadow.Color, shadow.Alpha);
        var edgeShader = SKShader.CreateColor(new SKColor(r, g, b, alpha), SKColorSpace.CreateSrgb());
        using var paint = new SKPaint
        {
            IsAntialias = true,
            Shader = edgeShader,
            FilterQuality = SKFilterQuality.Medium,
        };

        using var lowShader = SKShader.CreateColor(new SKColor(r, g, b, alpha), SKColorSpace.CreateSrgb());
        // Same color with alpha raised by 1.151 and clamped to a byte: alpha 128 gives 147.328,
        // rounded to 147.
        using var highShader = SKShader.CreateColor(new SKColor(r, g, b, (byte)Math.Clamp(
            (int)Math.Round(alpha * 1.151, MidpointRounding.AwayFromZero),
            nint.Zero,
            byte.MaxValue)), SKColorSpace.CreateSrgb());

        var layerPaint = new SKPaint
        {
            IsAntialias = true,
            FilterQuality = SKFilterQuality.Medium,
        };

        // The surface measures the shadow rect in cells rather than points, and the Scale below
        // lets the loop draw in point units that land on those cells.
        using var intermediate = SKSurface.Create(new SKImageInfo(
            (int)Math.Ceiling(shadowRect.Width / cell),
            (int)Math.Ceiling(shadowRect.Height / cell),
            SKColorType.Rgba8888,
            SKAlphaType.Premul,
            SKColorSpace.CreateSrgb()));
        if (intermediate == null)
            return;

        var intermediateCanvas = intermediate.Canvas;
        intermediateCanvas.Clear(new SKColor(r, g, b, 0));
        intermediateCanvas.Scale((float)(1 / cell), (float)(1 / cell));
        // Runs 201 passes with ratio = i / 128, so the square's half-size inset falls from 32 at i
        // = 0 to 0 at i = 128 and reaches -18 at i = 200, where left exceeds right. From i = 128
        // on, ratio is at least 1 and the high shader is used; 127 / 128 = 0.992 stays on the low
        // one.
        for (var i = 0; i <= 200; ++i)
        {
            var ratio = 0.0078125d * i;
            var inset = (float)(32 * (1 - ratio));
            var paintColor = (float)ratio <= 0.995f
                ? lowShader
                : highShader;
            var left = shadow.OffsetX - inset + BoxGrowthExtraPt;
            var top = shadow.OffsetY - inset + BoxGrowthExtraPt;
            var right = shadow.OffsetX + inset + BoxGrowthExtraPt;
            var bottom = shadow.OffsetY + inset + BoxGrowthExtraPt;

            // Intersect works in shadowRect-local cells: shift by the shadow origin.
            var localLeft = (float)(left - shadowRect.Left);
            var localTop = (float)(top - shadowRect.Top);
            var localRight = (float)(right - shadowRect.Left);
            var localBottom = (float)(bottom - shadowRect.Top);
            // The square is cut to the surface's device clip size, and only a non-empty overlap
            // draws the main fill and the second rect.
            var main = SKRect.Intersect(new SKRect(localLeft, localTop, localRight, localBottom),
                new(0, 0, intermediate.Canvas.DeviceClipBounds.Width, intermediate.Canvas.DeviceClipBounds.Height));
            if (!main.IsEmpty)
            {
                intermediateCanvas.Save();
                intermediateCanvas.ClipRect(new(0, 0, shadowRect.Width, shadowRect.Height));
                // The shader is set only here, so rings drawn before the first non-empty square
                // use the edge shader that paint was built with.
                paint.Shader = paintColor;
                intermediateCanvas.DrawRect(main, paint);

                // Ratio is rewritten here, and the ring below uses the new value. For i = 64,
                // ratio is 0.5, secondInset = 32 * (1 - 0.16412) = 26.748, and the new ratio is 1
                // - 32 / 58.748 = 0.455, so the second rect sits 14.57 in from each side.
                var secondInset = 32d * (1 - 0.08206047453250119d / ratio);
                ratio = 1 - 32d / (32 + secondInset);
                // A ratio above 1 collapses the second rect to zero size; a negative one, which
                // comes from a secondInset between -32 and 0, keeps the full square.
                var second = ratio > 1.0
                    ? (0, 0, 0, 0)
                    : ratio < 0
                    ? (localLeft, localTop, localRight, localBottom)
                    : ((float)(32 * ratio + localLeft), (float)(32 * ratio + localTop), (float)(localRight - 32 * ratio),
                        (float)(localBottom - 32 * ratio));
                var secondRect = SKRect.Intersect(new SKRect(second.Item1, second.Item2, second.Item3, second.Item4),
                    new(0, 0, intermediateCanvas.DeviceClipBounds.Width, intermediateCanvas.DeviceClipBounds.Height));
                if (!secondRect.IsEmpty)
                    intermediateCanvas.DrawRect(secondRect, paint);

                intermediateCanvas.Restore();
            }

            // The even-odd ring is the square minus a copy inset by 32 - 32 * ratio, so ratio
            // 0.455 leaves a band 17.43 wide; the ring is drawn even when the main square was
            // empty.
            var geometricInset = (float)(32 - 32 * ratio);
            var ultraFlatRing = new SKPath
            {
                FillType = SKPathFillType.EvenOdd,
            };
            ultraFlatRing.AddRect(new(localLeft, localTop, localRight, localBottom));
            ultraFlatRing.AddRect(new(geometricInset + localLeft, geometricInset + localTop,
                localRight - geometricInset, localBottom - geometricInset));
            intermediateCanvas.DrawPath(ultraFlatRing, paint);
        }

        using var intermediateImage = intermediate.Snapshot();
        canvas.DrawImage(intermediateImage, new SKRect(0, 0, intermediateImage.Width, intermediateImage.Height),
            shadowRect, layerPaint);
    }

    /// <summary>
    /// Grows the rect right and down only: width gains 2 * 3.1875 = 6.375. A 10 by 20 silhouette
    /// gives lowExtended 16.375 and highExtended 17.9995, which add 1 and 2 to the height, giving
    /// 16.375 by 23.
    /// </summary>
    internal static SKRect? RealizedShadowRect(SKRect clampedSilhouette, double blurRadiusPt)
    {
        const double extensionPerWalkBlur = 320d;
        var blur96 = blurRadiusPt * 96 / 72;
        var blurWalk = Math.Min(blur96, extensionPerWalkBlur);
        // The term 1 / 32 / 16 is integer division and equals 0, so a 6 pt blur (8 px, under the
        // 320 cap) gives 4 + 53 * 8 / 320 = 5.325. This extension applies only to silhouettes
        // narrower than 3.625.
        var extension4 = 4d + (53 + 1 / 32 / 16) * blurWalk / extensionPerWalkBlur;
        var extension5 = 5d + (49 + 31 / 32 / 16) * blurWalk / extensionPerWalkBlur;
        var lowCellCss = 4.25d * 72 / 96;
        var highCellCss = 5.333d * 72 / 96;
        var lowExtended = clampedSilhouette.Width + lowCellCss + lowCellCss;
        var highExtended = clampedSilhouette.Width + highCellCss + highCellCss;
        var height = clampedSilhouette.Height is 0
            ? 0
            : clampedSilhouette.Height + (lowExtended < 10
                    ? extension4
                    : highExtended < 10
                    ? extension5
                    : lowExtended < 20
                    ? 1
                    : lowExtended < 28
                    ? 2
                    : lowExtended < 31
                    ? 3
                    : 2)
                + (highExtended < 11
                    ? 3
                    : highExtended < 21
                    ? 2
                    : lowExtended < 29
                    ? 4
                    : 5);
        var width = (float)(clampedSilhouette.Width + lowCellCss + lowCellCss);
        return clampedSilhouette with { Bottom = (float)(clampedSilhouette.Top + height), Right = (float)(clampedSilhouette.Left + width) };
    }

    internal static double ShadowCell96(double blur96)
    {
        return 0;
    }

    internal static (byte, byte, byte, byte) RealizedShadowColor(SKColor color, double alpha)
    {
        // A channel keeps its mask when the masked bits reach about 32 and drops to 0 otherwise:
        // red 255 & 60 = 60 stays 60, while red 16 & 60 = 16 becomes 0. Alpha is scaled to 0..255
        // with rounding away from zero, so 0.5 becomes 128.
        static byte Channel(byte c, byte mask) => (byte)((c & mask) >= 255 * 0.12549 ? mask : 0);
        return (Channel(color.Red, 60), Channel(color.Green, 72), Channel(color.Blue, 76),
            (byte)Math.Clamp(
                (int)Math.Round(alpha * 255, MidpointRounding.AwayFromZero),
                nint.Zero,
                byte.MaxValue));
    }
}
