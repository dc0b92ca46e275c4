/*
 * Static helpers that draw embedded images onto a SkiaSharp canvas within layout bounds, taking
 * optional drawing properties, diagnostics and metafile context. They share one sampling setting
 * used for image draws.
 */
using Lornetec.Docx.Layout.Model;
using SkiaSharp;

namespace Lornetec.Docx.Rendering.Painting;

internal static class ImagePainter
{
    /// <summary>
    /// Linear filtering with linear mipmap blending smooths both upscaling and downscaling,
    /// blending between mip levels when an image is drawn much smaller than its pixel size. It is
    /// created once and shared by all calls.
    /// </summary>
    private static readonly SKSamplingOptions ImageSampling = new(SKFilterMode.Linear, SKMipmapMode.Linear);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public static void DrawImage(SKCanvas canvas, ImageRef imageRef, DrawingImageProperties? drawing,
        LayoutRect bounds, StrokeFloor floor, PageClamp page, RenderDiagnostics? diagnostics = null,
        MetafilePaintContext? metafiles = null)
    {
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private static string? UnplayedReason(ImageRef imageRef, MetafilePaintContext? metafiles) => null;

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private static SKPaint ImagePaint(DrawingImageProperties? drawing) => null;

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    internal static float[] LuminanceMatrix(DrawingImageProperties? drawing) => null;

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    internal static (SKRect Source, SKRect Destination) CropRects(SKImage image, DrawingImageProperties? drawing, SKRect destination) => default;

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private static float RoundSourcePixel(double value) => default;
}
