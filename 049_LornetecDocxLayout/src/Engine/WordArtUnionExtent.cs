using Lornetec.Docx.Layout.Fonts;
using SkiaSharp;

namespace Lornetec.Docx.Layout.Engine;

/// <summary>
/// Layout's extent of a <c>w:pict</c>/VML <b>preset</b> placeholder-art shape. Its floating
/// <c>wp:extent</c> from the shape's union ink won't do: the band is summed from quantised glyph
/// advances, while layout lays that run out at its exact point advances. The two disagree: each
/// advance's rounding compounds with the word's length, so an extent computed from the shape's
/// union ink under-extents and nips the last line. Rich text is unaffected on this path because
/// its font ascent/descent dominate any glyph ink; preset art needs the same treatment for its extent.
/// </summary>
internal static class WordArtUnionExtent
{
    /// <summary>
    /// Reference point size for measuring ink. Callers pass it as refSize, and extents scale from
    /// it to the run's real size.
    /// </summary>
    internal const float RefSize = 100f;

    /// <summary>
    /// Places the shape's baseline from the font's top and bottom at refSize and the ink's vertical
    /// middle. The optional GDI descent fraction takes part only when a value is given.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    internal static float FitShapeBaseline(double? gdiDescentFraction, float fontTop, float fontBottom,
                                          float refSize, float inkMidY) => default;

    /// <summary>
    /// Word keeps an integral 90/180/270 handle rotation as the shape's snapped rotation; the
    /// sine/cosine pair is the group/shape transform.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    internal static (double Sin, double Cos) Snap(double rotationDegrees) => default;

    /// <summary>
    /// Ink bounds after the snapped rotation is applied, with the em-space path scaled by refSize
    /// and the advance, and fitted to the box. controlPointBounds uses the path's control points
    /// instead of its tight bounds.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    internal static SKRect SnappedInkBounds(SKPath inkInEm, float advance, float refSize,
                                           float boxWidth, float boxHeight, Model.ShapeTransform transform,
                                           bool controlPointBounds = false) => default;

    /// <summary>
    /// The width and height layout reserves for an inline text-art shape in its box. Null means no
    /// footprint comes from this path.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    internal static (double Width, double Height)? InlineFootprint(Model.AnchoredTextPathContent textPath,
                                                                  double boxWidth, double boxHeight,
                                                                  IFontEnvironment fonts) => null;
}
