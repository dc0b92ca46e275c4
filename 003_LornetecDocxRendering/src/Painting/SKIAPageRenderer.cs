using System.Security.Cryptography;
using Lornetec.Docx.Layout;
using Lornetec.Docx.Rendering.Embedding;
using Lornetec.Docx.Rendering.Scene;
using Lornetec.Metafile;
using HarfBuzzSharp;
using SkiaSharp;

namespace Lornetec.Docx.Rendering.Painting;

/// <summary>
/// Rendering target for the Skia backend.
/// </summary>
public enum RenderTarget
{
    /// <summary>
    /// Render into a pixel bitmap.
    /// </summary>
    Raster,

    /// <summary>
    /// Render into a vector <see cref="SKPicture"/>.
    /// </summary>
    Vector,
}

/// <summary>
/// Page bounds together with the matrix they were recorded under.
/// </summary>
internal readonly record struct PageClamp(SKRect Bounds, SKMatrix Matrix)
{
    public SKRect? Intersect(SKCanvas canvas, SKRect rect)
    {
        var total = canvas.TotalMatrix;
        if (SameMatrix(in total, Matrix))
            return Intersection(Bounds, rect);

        // A singular canvas matrix has no inverse, so the rectangle is returned unclipped.
        if (!total.TryInvert(out var inverse))
            return rect;

        // Bounds go to device space through the recorded matrix, then back through the current
        // inverse. MapRect returns the bounding box of the mapped corners, so under rotation or
        // skew the clip can be looser than the page.
        var local = inverse.MapRect(Matrix.MapRect(Bounds));
        return Intersection(local, rect);
    }

    private static SKRect? Intersection(SKRect a, SKRect b)
    {
        var result = SKRect.Intersect(a, b);
        // An empty overlap returns null rather than a zero-sized rectangle.
        return result.IsEmpty ? null : result;
    }

    /// <summary>
    /// All nine entries are compared exactly, with no tolerance.
    /// </summary>
    private static bool SameMatrix(in SKMatrix a, in SKMatrix b)
    {
        return a.ScaleX == b.ScaleX
            && a.SkewX == b.SkewX
            && a.TransX == b.TransX
            && a.SkewY == b.SkewY
            && a.ScaleY == b.ScaleY
            && a.TransY == b.TransY
            && a.Persp0 == b.Persp0
            && a.Persp1 == b.Persp1
            && a.Persp2 == b.Persp2;
    }
}
