using Lornetec.Docx.Layout.Model;

namespace Lornetec.Docx.Layout.Engine;

/// <summary>
/// The wrap footprint of a floating object: the object rect expanded by its wrap distances and effect extent, the bottom of its wrap band,
/// and how much usable room its wrap zone leaves beside it.
/// Pure coordinate logic; the per-engine frame/margin/column wiring lives in each caller.
/// </summary>
internal static class FloatWrapFootprint
{
    /// <summary>
    /// Width and height come from the expanded right and bottom edges minus the expanded left and
    /// top, so each side grows by its own distance plus effect extent.
    /// </summary>
    public static LayoutRect Expand(LayoutRect bounds, FloatingDistances dist, FloatingDistances effect) => new(
        bounds.X - (dist.Left + effect.Left), bounds.Y - (dist.Top + effect.Top),
        (bounds.X + bounds.Width) + (dist.Right + effect.Right) - (bounds.X - (dist.Left + effect.Left)),
        (bounds.Y + bounds.Height) + (dist.Bottom + effect.Bottom) - (bounds.Y - (dist.Top + effect.Top)));

    /// <summary>The wrap footprint: the bounds expanded by the wrap distances alone (effect extent zero).</summary>
    public static LayoutRect ExpandWrapBounds(LayoutRect bounds, FloatingDistances distances) =>
        Expand(bounds, distances, FloatingDistances.Zero);

    /// <summary>The wrap zone a square/tight/through float occupies on its declared side — the contour interval for a text-wrap polygon (padded), the wrap bounds otherwise; null for every other wrap mode.</summary>
    public static WrapZone? SideZone(AnchoredObject obj, FloatingObjectFrame frame)
    {
        if (obj.Wrap is not (FloatingWrap.Square or FloatingWrap.Tight or FloatingWrap.Through))
        {
            return null;
        }

        // A polygon contour applies only to tight and through wrap; square always uses the
        // rectangle. A zero-sized frame skips the contour, since its fractional bounds would scale
        // to nothing.
        if (obj.Wrap != FloatingWrap.Square && obj.WrapPolygon is { Bounds: { } cb } poly &&
            frame.Bounds is { Width: > 0, Height: > 0 })
        {
            // The polygon bounds are fractions of the frame, so 0.1 on a 200 pt wide frame means
            // 20 pt in from its left edge.
            var (l0, t0, r0, b0) = cb;
            var padX = obj.Distances.Left + obj.EffectExtent.Left;
            var padR = obj.Distances.Right + obj.EffectExtent.Right;
            var padY = obj.Distances.Top + obj.EffectExtent.Top;
            var padB = obj.Distances.Bottom + obj.EffectExtent.Bottom;
            var fb = frame.Bounds;
            // Pads of distance plus effect extent widen the scaled contour on each side. The left
            // and right pads are kept on the zone so contour lookups can pad each line the same
            // way.
            return new WrapZone(
                fb.X + (l0 * fb.Width) - padX, fb.X + (r0 * fb.Width) + padR,
                fb.Y + (t0 * fb.Height) - padY, fb.Y + (b0 * fb.Height) + padB, obj.WrapSide)
            {
                Contour = poly,
                ContourFrame = fb,
                ContourPadLeft = padX,
                ContourPadRight = padR,
            };
        }

        return WrapZone.FromRect(frame.WrapBounds, obj.WrapSide);
    }

    /// <summary>Bottom bound of the float's wrap band; null when the float does not wrap.</summary>
    public static double? BandBottom(AnchoredObject obj, FloatingObjectFrame frame)
        => obj.Wrap != FloatingWrap.None ? frame.WrapBounds.Y + frame.WrapBounds.Height : null;

    /// <summary>Clamps a floor so it does not descend past the page's body bottom.</summary>
    public static double CapFloorAtPageBottom(double floor, PageSetup page) => Math.Min(floor, PageBottomFloor(page));

    /// <summary>The page-bottom bound of the body.</summary>
    public static double PageBottomFloor(PageSetup page) => page.Height - page.MarginBottom;

    /// <summary>
    /// Whether the float's wrap zone (the given one, or its own side zone, or its wrap bounds) leaves a usable remnant in the band.
    /// Usable means at least compat.MinUsableSegmentWidth wide.
    /// </summary>
    public static bool HasUsableSideBand(
        AnchoredObject obj,
        FloatingObjectFrame frame,
        double bandX,
        double bandWidth,
        LayoutCompatibility compat,
        WrapZone? zone = null)
    {
        var w = zone ?? SideZone(obj, frame);
        // With no side zone (for example top-and-bottom wrap) the full wrap bounds stand in for
        // the occupied span.
        var (wrapLeft, wrapRight) = w is { } z ? (z.Left, z.Right) : (frame.WrapBounds.X, frame.WrapBounds.X + frame.WrapBounds.Width);
        return UsableSideRemnant(wrapLeft, wrapRight, obj.WrapSide, bandX, bandWidth) >= compat.MinUsableSegmentWidth;
    }

    /// <summary>The usable horizontal remnant a float's wrap region leaves in a layout band — left of the occupied span, right of it, or the wider side (Both) — the call sites' side-selection rule, in one place.</summary>
    public static double UsableSideRemnant(double wrapLeft, double wrapRight, FloatingWrapSide side, double bandX, double bandWidth)
    {
        // The gaps can be negative when the float overhangs the band edge, and a negative remnant
        // never counts as usable.
        var leftGap = wrapLeft - bandX;
        var rightGap = (bandX + bandWidth) - wrapRight;
        return side switch
        {
            FloatingWrapSide.Left => leftGap,
            FloatingWrapSide.Right => rightGap,
            _ => Math.Max(leftGap, rightGap),
        };
    }

    /// <summary>Whether a square/tight/through float anchors in the paragraph; with <paramref name="flowRelativeOnly"/>, only floats whose vertical reference is flow-relative count.</summary>
    public static bool AnchorsSideWrapFloat(ParagraphModel paragraph, bool flowRelativeOnly = false)
    {
        foreach (var inline in paragraph.Inlines)
        {
            // With flowRelativeOnly set, page-space vertical references are skipped because they
            // do not move with the paragraph.
            if (inline is FloatingAnchor { Object: { Wrap: FloatingWrap.Square or FloatingWrap.Tight or FloatingWrap.Through } obj }
                && (!flowRelativeOnly || FloatReferenceFrames.IsFlowRelativeVertical(obj.Vertical.RelativeFrom)))
            {
                return true;
            }
        }
        return false;
    }
}
