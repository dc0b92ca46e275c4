using Lornetec.Docx.Layout.Model;

namespace Lornetec.Docx.Layout.Engine;

// The facts one column's placement of a floating table has to agree on: whether the float is
// handed to the next column or page, where a near anchor lands, and how much room a fragment has.
internal sealed class FloatingTableAnchorPage(
    TablePosition pos,
    FloatingTablePlacer.PageFlowSnapshot state,
    FloatingTableBox box,
    bool noRoomBeside)
{
    // A float whose anchor sits at or past the page's writable bottom has no row left beside it,
    // so hand the float to a column where the anchor lands directly.
    // Only meaningful with page content already placed: an empty page has support enough for any
    // float.
    internal FloatingTablePlacer.FloatDeferral FullWidthDeferral(double anchorY, double originY)
    {
        // With room beside the float, or on an empty page, no full-width deferral applies.
        if (!noRoomBeside || !state.PageHasContent)
        {
            return FloatingTablePlacer.FloatDeferral.None;
        }
        bool textAnchored = FloatingTableAnchoring.IsTextAnchoredVertically(pos);
        // Text-anchored floats move only a column, since the anchor may land within the next
        // column on the same page.
        if (textAnchored && anchorY >= state.EffectiveBottom)
        {
            return FloatingTablePlacer.FloatDeferral.NextColumn;
        }
        // Page and margin anchors do not move with text, so a later column on this page would give
        // the same position; defer to the next page instead.
        if (!textAnchored &&
            (pos.Vertical.Anchor is TableAnchor.Page or TableAnchor.Margin) &&
            pos.Vertical.Alignment is not TablePositionAlignment.Inline &&
            !HasRoomBeside(originY))
        {
            return FloatingTablePlacer.FloatDeferral.NextPage;
        }
        return FloatingTablePlacer.FloatDeferral.None;
    }

    // Only on a page with content and room beside the float, whose origin has passed the writable bottom.
    internal FloatingTablePlacer.FloatDeferral CarriedNarrowDeferral(LayoutCompatibility compatibility, double originY)
    {
        // The 0.01 tolerance keeps an origin that sits on the writable bottom, within rounding,
        // from counting as past it.
        if (!noRoomBeside && state.PageHasContent && FloatingTableAnchoring.IsOffsetBelowTextAnchor(pos) &&
            compatibility.CarriesDisplacedFloatToNextPage && originY > state.EffectiveBottom + 0.01)
        {
            return FloatingTablePlacer.FloatDeferral.NextPage;
        }
        return FloatingTablePlacer.FloatDeferral.None;
    }

    // Saturating clamp for a near anchor offset below its text: seat the float's first row against
    // the page bottom instead of letting it land past the real page boundary.
    internal double SaturatedLandingTop(double originY)
    {
        if (!noRoomBeside && FloatingTableAnchoring.IsOffsetBelowTextAnchor(pos) &&
            box.FirstRowExtent is { } firstRowExtent)
        {
            // Example: with page height 792 and first row extent 30, the top is capped at 792 - 30
            // - 10.75 = 751.25.
            return Math.Min(originY, state.Page.Height - firstRowExtent - SaturationSafetyMargin);
        }
        return originY;
    }

    // A text-anchored float without offset whose first row does not fit in the room left below its
    // origin moves to the next page.
    internal FloatingTablePlacer.FloatDeferral StrandedNarrowDeferral(double originY) =>
        !noRoomBeside && state.PageHasContent &&
        FloatingTableAnchoring.IsTextAnchoredVertically(pos) &&
        pos.Vertical.OffsetPoints == 0 &&
        box.FirstRowExtent is { } firstRowExtent &&
        firstRowExtent > state.EffectiveBottom - originY + 0.01
            ? FloatingTablePlacer.FloatDeferral.NextPage
            : FloatingTablePlacer.FloatDeferral.None;

    /// <summary>
    /// Once the origin has passed the writable bottom, the fragment may use room down to the
    /// physical page edge instead of the writable bottom; the result can be zero or negative when
    /// the origin is below that limit.
    /// </summary>
    internal double FragmentBudget(double originY) =>
        (originY > state.EffectiveBottom + 0.01 ? state.Page.Height : state.EffectiveBottom) - originY;

    // Whether the body already placed on the page still fits in the column room the float's
    // box (with its distances from text) leaves free.
    private bool HasRoomBeside(double originY)
    {
        // The obstructed band is the box plus its distances from text, clipped to the body area,
        // so a float partly off the writable area obstructs only its visible part.
        double bottom = Math.Min(
            originY + box.Height + pos.FromText.Bottom,
            state.EffectiveBottom);
        double top = Math.Max(originY - pos.FromText.Top, state.BodyTop);
        double obstructed = Math.Max(0, bottom - top);
        double inColumnRoom = state.EffectiveBottom - state.BodyTop - obstructed;
        // Example: body 72 to 720 with 200 obstructed leaves 448; a cursor 400 below the body top
        // still fits.
        return state.CursorY - state.BodyTop <= inColumnRoom + 0.01;
    }

    private const double SaturationSafetyMargin = 10.75;
}
