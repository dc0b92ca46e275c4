using System.Runtime.CompilerServices;
using SkiaSharp;

namespace Lornetec.Docx.Rendering.Painting
{
    /// <summary>
    /// The page clip bounds together with the matrix they were captured under.
    /// <para>When the canvas' current matrix equals <see cref="Matrix"/>, or can't be inverted,
    /// <see cref="Intersect"/> is a plain rect-vs-rect test against <see cref="Bounds"/>.
    /// Otherwise the rect and the bounds are mapped into device space, intersected there, and
    /// the overlap is mapped back through the inverse of the current matrix.</para>
    /// </summary>
    internal readonly record struct PageClamp(SKRect Bounds, SKMatrix Matrix)
    {
        /// <summary>
        /// The part of <paramref name="rect"/> that lies inside the page clip, in the rect's own
        /// coordinate space; <see langword="null"/> when the rect is fully outside the clip.
        /// </summary>
        public SKRect? Intersect(SKCanvas canvas, SKRect rect)
        {
            // The matrix is read once per call, so the result always reflects the canvas state at
            // the moment of the call.
            SKMatrix ctm = canvas.TotalMatrix; SKMatrix pageMatrix = Matrix;
            // Despite its name, this check passes only when all nine components match exactly, so
            // a near-equal float matrix takes the device-space path.
            if (IsTranslate(in ctm, in pageMatrix))
            { return Overlap(rect, Bounds); }
            // A singular matrix cannot map the overlap back into the caller's coordinates, so the
            // untransformed test is used instead.
            if (!ctm.TryInvert(out SKMatrix inverse)) { return Overlap(rect, Bounds); }
            // Map rect into device space through the CTM, intersect it with the page bounds
            // mapped the same way, then map the overlap back into the caller's coordinates.
            if (Overlap(ctm.MapRect(rect), pageMatrix.MapRect(Bounds)) is not SKRect overlapPage)
            { return null; }
            // Under rotation or skew, mapping back gives the bounding box of the overlap, which
            // can be larger than the true visible part.
            return inverse.MapRect(overlapPage);
        }
        /// <summary>
        /// Intersection of <paramref name="a"/> and <paramref name="b"/>, or null when they
        /// don't overlap.
        /// </summary>
        private static SKRect? Overlap(SKRect a, SKRect b)
        {
            // The explicit check makes non-overlapping rects return null instead of an empty rect.
            if (!a.IntersectsWith(b)) { return null; }
            a.Intersect(b); return a;
        }
        /// <summary>
        /// Exact component-wise equality of two matrices.
        /// </summary>
        private static bool IsTranslate(in SKMatrix a, in SKMatrix b) =>
            a.ScaleX == b.ScaleX && a.SkewX == b.SkewX && a.TransX == b.TransX &&
            a.SkewY == b.SkewY && a.ScaleY == b.ScaleY && a.TransY == b.TransY &&
            a.Persp0 == b.Persp0 && a.Persp1 == b.Persp1 && a.Persp2 == b.Persp2;
    }
}
