using System;
using System.Collections.Generic;
using Lornetec.Docx.Layout.Model;

namespace Lornetec.Docx.Layout.Engine;

/// <summary>
/// Decides where a floating (<c>wp:anchor</c>) table honoured by the engine lands, and
/// measures it as an out-of-flow table object. Two decisions — where its top-left corner
/// sits, and where the flowed text must step aside for it — in page space; ordering and
/// painting it is <see cref="LayoutPage"/>'s job, and knowing when its caption flows
/// is <see cref="PageBlockSequence"/>'s.
/// </summary>
/// <remarks>
/// <para>
/// <b>Measured under this column's width.</b> The table lays out with
/// <see cref="TableGridFrame.LayOut"/>, the cell column widths scaled to the
/// <c>&lt;w:tblW&gt;</c> override; its bounds <c>Size</c> is therefore the declared
/// <c>tblW</c> when the table carries one, the summed grid otherwise. We pass
/// <c>rectX - ContainerX</c> so a left/inside/outside-anchored table with no
/// <c>tblpX</c>, or a column width past BandX + availableWidth,
/// never resolves out-of-band.
/// </para>
/// <para>
/// <b>Left edge — the two-axis resolve.</b> <see cref="FloatResolver.ResolveFloatOriginX"/>,
/// at the band (or column, when <c>relativeFromHeight</c> is unhonoured) and the metadata
/// column slot; <c>tblpX</c> <c>&lt;</c> the offset, then <c>tblpXSpec</c> <c>&lt;</c>
/// the spec bucket. <c>tblpXSpec</c> outranks <c>tblpX</c>; an unrecognized value falls
/// through.
/// </para>
/// <para>
/// <b>Top edge — the bare-y overlap that stacked two landing shapes.</b>
/// The bare-<c>tblpY</c> landing is
/// <see cref="FloatingTableAnchoring.LandingY"/> = the entry (or column entry) plus
/// <c>tblpY</c> — a page-above entry is out-of-band and normal; a column-bounded cell's
/// is the caller's clamped cell top. A <c>tblpY</c>-less table lands in the advancing
/// text column at the paragraph's cursor, which
/// <see cref="FloatPlacer.PlaceFloat"/> derives from the scan-applied indents — the same
/// world the overlap resolve projects onto via <see cref="FloatingTableExclusion"/> and
/// the <see cref="BlockSequenceBase"/> flow-mirror drag a paginated border/shade fragment
/// moves its band by. The test is
/// <see cref="FloatingTableExclusion.LandingOverlapsPlacedFloat"/>, whose single-extent
/// form skips any extent already past the declared landing; through
/// <c>IBlockFlow.TryReserveTable</c>'s ordinal distinctness, only exact duplicates fire.
/// On a fire, the landing blocks in <c>forward</c> order (bare anchor paragraph
/// leads) until this page's flow clears the landing
/// plus the table's height — measured by <see cref="FloatingTableBox.FlowClearBottom"/>
/// for a border/shade whose band carries it, else the table's outer
/// <see cref="WrapBounds"/>; the measured height can overstate the grown band
/// (a mid-row split in the column), which errs as the clear rule always has — toward
/// clearing. Wordlike's <see cref="WordCompatibilityMode.Word2010"/>
/// gate keeps the row-arithmetic its histories passed (the <c>CellWraps*</c> ids),
/// with one carve-out: a landing pushed clear of a placed float in a
/// <c>pBdr</c>/<c>shd</c> band keeps running, since it is reserving a place for
/// its own text rather than overlapping another shape. The clear truthful-fails when no
/// full-width gap exists this page
/// (<see cref="FloatDeferral.NextPage"/>/<see cref="FloatDeferral.NextColumn"/>),
/// before any row laying — so a deferred table leaves the flow, the counter and the float
/// stack untouched.
/// </para>
/// <para>
/// <b>Exclusion — the aside vs above-and-below tower.</b>
/// <see cref="FloatingTableExclusion.ForFragment"/>. The split is proved in OOXML Part 1
/// §20.4.2.13 (<c>WrapTextInWord2010TowerInMSWord</c> ⟺
/// <c>WrapTextNeverInMSWord</c>): a table wraps to the aside zone only when its
/// <c>tblpX</c>/<c>tblpXSpec</c> gives it a horizontal side and the usable remnant
/// of that side is at least <see cref="FloatingTableExclusion.NarrowSideRemnant"/>; a
/// centered table (<c>tblpXSpec="center"</c>, §20.4.2.43), a <c>tblpY</c>-only one, or an
/// aside remnant under 72pt is the above-and-below tower. A text-wrap border or shade band
/// (§17.3.1.24/§17.3.1.31) is a family-wide full-width reserve
/// <see cref="FloatingTableExclusion.ReservesFullSideBand"/> — by construction a box around
/// a table spans the column, so narrowing that box's text to its wider side strands it in
/// the table's shadow. The bottom interval reaches the first row break landed
/// past the top (or the whole table, unbroken); where this fragment fills the rest of the
/// page, the interval's top yields to <see cref="TablePageFitting.DefaultNeedsFreshPage"/>.
/// These land after the gate + carve-out above (the clear rule), so they
/// match the final origin; the attribution stays global/ordinal because a paragraph
/// left of this landing can lay after it, and its counter has to stop it from firing
/// on a landing outside its own overlap interval.
/// </para>
/// </remarks>
internal static class FloatingTablePlacer
{
    /// <summary>
    /// Where the flow bottom moved when a float deferred a clip — surfaced by
    /// <see cref="PageBlockSequence.RunColumn"/> in the <c>WorldAdvanced</c>
    /// post-body trace: <c>nextColumn</c> the remainder clears in the next column of this
    /// page, <c>nextPage</c> this page's column flow ran out.
    /// </summary>
    internal enum FloatDeferral
    {
        /// <summary>
        /// No deferral: the table landed on this page.
        /// </summary>
        None,
        /// <summary>
        /// The remaining space clears in a later column of the same page.
        /// </summary>
        NextColumn,
        /// <summary>
        /// This page's column flow ran out, so the table retries on the next page.
        /// </summary>
        NextPage,
    }

    /// <summary>
    /// The slice of the page's text flow a landing decision reads and a clear writes —
    /// the landing sites already thread cursor, floor, bodyTop and the content box at
    /// their call site, so the placer takes them in one immutable snapshot instead of a
    /// ref-parameter dance and read back the updated cursor and floor in the result.
    /// </summary>
    internal readonly record struct PageFlowSnapshot(
        double ContainerX,
        double ContentWidth,
        double CursorY,
        double FloatFloor,
        double EffectiveBottom,
        double BodyTop,
        bool PageHasContent,
        PageSetup Page,
        double DefaultLineHeight,
        bool NextBlockStacksDisplacedFloat);

    /// <summary>
    /// Lays out and stacks one table that deferred off the page, carrying the state a
    /// split table's row loop keeps (the index of the next row, a fragment's canonical
    /// full-width measure, the top it re-declares); the one-frame stack of
    /// <see cref="PlaceContinuation"/>'s own comment lives on that state, not in the
    /// recursion's locals. Null only for a worker-less driver call.
    /// </summary>
    internal sealed record FloatContinuation(
        TableBlockLayout Next,
        double OriginX,
        double AvailableWidth,
        FloatingDistances FromText,
        bool Narrow);

    /// <summary>
    /// <paramref name="CellAnchors"/> are the cell-story anchor placements this fragment laid
    /// (the landings an anchored image/shape inside it wraps against; empty at body level,
    /// not recorded on the page frame) — <see cref="TableCellDrawer.CollectCellReservations"/>'s
    /// cross-part placements. <paramref name="SideWrapZone"/> and
    /// <paramref name="FloatFloorExtension"/> (page only; cell siblings only in
    /// <c>+FloatFloors333</c>) come from <see cref="FloatingTableExclusion.ForFragment"/>.
    /// </summary>
    internal sealed record Placement(
        FloatingTableFrame Frame,
        double? FloatFloorExtension,
        WrapZone? SideWrapZone,
        IReadOnlyList<AnchorPlacement> CellAnchors)
    {
        /// <summary>
        /// Non-null only for a split table — its next fragment resumes at the same landing
        /// on the next page's column, see <see cref="PageBlockSequence.RunColumn"/>.
        /// </summary>
        public FloatContinuation? Continuation { get; init; }
    }

    /// <summary>
    /// Decides where <paramref name="original"/>'s <paramref name="pos"/> lands and measures
    /// it as a floating table: the bounds origin is page space, the cells' owned
    /// painting re-keyed to <paramref name="floatOrder"/>.
    /// </summary>
    public static Placement? TryPlace(
        TableModel original,
        TablePosition pos,
        PageFlowSnapshot state,
        int floatOrder,
        LayoutOptions options,
        IBlockFlow flow,
        LayoutContext ctx,
        out FloatDeferral deferral,
        FootnoteReserver? reserver = null)
    {
        // The out value is set first so every early return that yields null carries a defined
        // deferral.
        deferral = FloatDeferral.None;
        var document = ctx.Document;

        // Measurement and exclusion.
        // `FloatingTableBox` is one measure with one projection — the tblW-override
        // availableWidth and the wrapped (that width - 2*tblCellSpacing) box fit, the
        // metadata column slot, the anchor projection, the grid box, the measured frame
        // and its height — and `GridBox`/`Measure` are where that projection's exclusion
        // rides: the coordinate it projects in is the named exclusion.

        var box = FloatingTableBox.Measure(
            original, state.ContentWidth, state.ContainerX, state.CursorY, options, flow, ctx);
        // Width and height come from one measure under the tblW override, so the origin resolve,
        // the fragment budget and the diagnostic all agree on the table's size.
        var table = box.Table;
        var availableWidth = box.AvailableWidth;
        var measuredWidth = box.Width;
        var measuredHeight = box.Height;

        // The position is projected once onto the horizontal and vertical axes, and both resolves
        // below read the same projection.
        var (hPosition, vPosition) = FloatingTableAnchoring.Project(pos);
        // The grid box offset and width depend on the compatibility mode, so the same table can
        // land at a slightly different x under different modes.
        var (anchorBoxX, gridBoxWidth) = box.GridBox(ctx.Compatibility);

        // Left edge: the unified bucket-exhaustive two-axis resolve against
        // the BODY page - tblpX < offset, then tblpXSpec < spec bucket. body-level path, so the
        // cell parameters are null and bucket 2 (CellContentLeft) is unreachable. The resolved
        // grid border-box origin minus anchorBoxX is this fragment's origin: the anchored box's
        // positioning offset is its origin < tblCellSpacing/2 (the `&&` early-return discards that
        // sub-linecap remainder byte-identically), so the origin sits at anchorBoxX and the
        // subtraction recovers the resolve's codepoint-identical <= 0.5pt remainder. Routing
        // the landing through ResolveFloatOriginX at the body call site is byte-identical to
        // the old FloatingTableAnchoring.FloatOriginX(horizontal/relativeFrom, availableWidth,
        // ColumnX, BandX) because the page's pageMargin/column/margin/bandX slots coincide and
        // the unreachable cell XAnchor bucket never changes the fallthrough (the cellX_bucketInertAtBodyCallSite law).
        // The body's left-edge resolve — the tblpX/left/right/inside/outside bucket into the
        // grid box's left edge, a body float in this page's band.
        var projectedX = FloatResolver.ResolveFloatOriginX(
            hPosition, gridBoxWidth, state.Page, state.ContainerX, state.ContentWidth,
            state.ContainerX, table.SourcePath,
            diagnostics: new List<Diagnostic>());
        // Subtracting the grid box's offset turns the resolved grid-border origin back into the
        // fragment's origin, so the measured frame and the wrap bounds share one left edge.
        var fragmentOriginX = projectedX - anchorBoxX;
        var fromText = pos.FromText;
        var leftDistance = fragmentOriginX - fromText.Left;
        // The right edge adds only the right wrap distance to the measured width, so the pair is
        // the table's outer extent including its text clearance, which is what the side-remnant
        // test measures.
        var rightDistance = fragmentOriginX + measuredWidth + pos.FromText.Right;

        // The paragraph-flow yield first reads the landing's bare y, so
        // the top resolves before anything projects.
        var needsFreshPage = FloatResolver.UsableSideRemnant(
                leftDistance, rightDistance, FloatingWrapSide.Both,
                state.ContainerX, state.ContentWidth) < 72;
        // Only a full-width landing is pushed down to the float floor; a side-wrapping table lands
        // at the plain cursor and lets text flow beside earlier floats.
        var cursorY = needsFreshPage
            ? Math.Max(state.CursorY, state.FloatFloor)
            : state.CursorY;
        // The flow rectangle has zero height because only its top and width feed the vertical
        // resolve; the table's own height is passed separately.
        var zeroWidthFlowRect = new LayoutRect(state.ContainerX, cursorY, state.ContentWidth, 0);
        var resolveDiagnostics = new List<Diagnostic>();
        var (bareOriginX, tentativeTopY) = FloatResolver.ResolveFloatOrigin(
            hPosition, vPosition, gridBoxWidth, measuredHeight, state.Page,
            state.ContainerX, state.ContentWidth, zeroWidthFlowRect,
            state.ContainerX, cursorY,
            table.SourcePath, resolveDiagnostics);

        // Above: shift by the grid box's own origin to land the table's border box.
        // CellSpacing insets borders and content symmetrically, so the box spans the grid
        // exactly and the translation is origin - anchorBoxX.
        var originX = bareOriginX - anchorBoxX;
        var topY = tentativeTopY;

        // The band has to open on a page with a body (below) and the landing below the
        // current flow, else it defers and re-measures next page.
        var floatingAnchor = new FloatingTableAnchorPage(pos, state, box, needsFreshPage);
        // The three deferral checks run in this order and each returns before any row is laid out
        // or any resolve diagnostic is kept, so a deferred table leaves the diagnostics, the flow
        // and the float order untouched.
        var deferLanding = floatingAnchor.FullWidthDeferral(cursorY, topY);
        if (deferLanding != FloatDeferral.None)
        {
            deferral = deferLanding;
            return null;
        }

        // The narrow check reads the compatibility mode, so the same landing may defer under one
        // mode and stay under another.
        var narrowDeferLanding = floatingAnchor.CarriedNarrowDeferral(ctx.Compatibility, topY);
        if (narrowDeferLanding != FloatDeferral.None)
        {
            deferral = narrowDeferLanding;
            return null;
        }

        // The landing top may be clamped here, and the stranded check after it must read that
        // clamped top rather than the tentative one.
        topY = floatingAnchor.SaturatedLandingTop(topY);
        var strandNarrowLanding = floatingAnchor.StrandedNarrowDeferral(topY);
        if (strandNarrowLanding != FloatDeferral.None)
        {
            deferral = strandNarrowLanding;
            return null;
        }

        // Resolve diagnostics are added only once the table is sure to land on this page; a
        // deferral drops them, so the retry on the next page does not report them twice.
        ctx.Diagnostics.AddRange(resolveDiagnostics);

        // A whole table taller than what remains splits at row boundaries onto the
        // following pages (After output, LibreOffice, Google Docs; selection by intent
        // — the Seams invariant): fragment 1 keeps the landing, each
        // continuation re-anchors at the page's top below the invariant body
        // band. The bare-anchor landing - LandingY = 0 - is kept page-relative
        // rather than dragged to the next column's top - the clear rule's own
        // test; an offset landing fragments too (the zero clause
        // kept pagination.text.track's table2, which Google Docs left whole, on one
        // page). A full-width landing with no full-width gap is the paragraph
        // reserve's job — this path can fragment whenever tblpX/left/right keeps
        // a side zone, and that side zone is not this landing's gap;
        // fragments reflow to the narrowed width through
        // TablePageFitting.FragmentWidthParameters. A positive-LandingY block
        // pulls the landing down to the next column (its own needsFreshPage defer
        // above), then fragments there — reflowing to the landing's own width
        // through that same helper. A MSWord dimmed case keeps the single bottom-clamped
        // paint until its renders pin the pivot.
        TableBlockLayout? continuation = null;
        var fragmentBudget = floatingAnchor.FragmentBudget(topY);
        // A split happens only for a full-width landing or a narrow-fragmenting position, never
        // for both at once, since splitNow is false whenever needsFreshPage holds.
        var splitNow = !needsFreshPage && FloatingTableAnchoring.FragmentsWhenNarrow(pos);
        TableFrame frame;
        IReadOnlyList<AnchorPlacement> cellAnchors;
        // The 0.01pt tolerance keeps a table that fits its budget exactly, give or take rounding,
        // from splitting off an empty trailing fragment.
        if ((needsFreshPage || splitNow) && measuredHeight > fragmentBudget + 0.01)
        {
            (frame, cellAnchors, continuation) = TableBlockLayout.MeasureFloatFragment(table, originX, topY, availableWidth, fragmentBudget,
                document.DefaultTabStop, options, flow, ctx, reserver);
        }
        else
        {
            (frame, cellAnchors) = TableBlockLayout.MeasureWhole(table, originX, topY, availableWidth, document.DefaultTabStop,
                options, flow, ctx, reserver);
        }
        // The wrap bounds grow the frame by the from-text distances, so the exclusion and the
        // diagnostic for overlaps both see the clearance text must keep, not the bare border box.
        var bounds = FloatResolver.ExpandWrapBounds(frame.Bounds, pos.FromText);

        var floatingFrame = new FloatingTableFrame(frame, FloatingLayer.InFrontOfText, floatOrder, bounds);

        // The side wrap zone is offered only when the landing is not full-width; the continuation
        // flag lets the exclusion stop its bottom interval at this fragment's row break rather
        // than the whole table.
        var (floorExtension, sideWrapZone) = FloatingTableExclusion.ForFragment(bounds, !needsFreshPage, continuation is not null, state.Page);
        // The anchor paragraph's line can sit between the table and the flow, so the floor
        // extension is widened to cover it after the fragment's own interval is known.
        floorExtension = FloatingTableExclusion.WithInterposedAnchorLine(floorExtension, pos, state);

        // Only an unsplit table can clip: a split one already fit its fragment to the budget. The
        // check compares against the page height, not the body bottom, so a table that only enters
        // the bottom margin is not reported.
        var clips = continuation is null && topY + measuredHeight > state.Page.Height + 0.01;
        // Floating-table placement is recorded without a counter;
        // the message and surfaced fields are byte-stable.
        ctx.Diagnostics.Add(new Diagnostic(
            "table-floating",
            DiagnosticSeverity.Info,
            clips
                ? $"Floating table placed out of flow at ({originX:0.#}, {topY:0.#})pt; its bottom " +
                  $"({topY + measuredHeight:0.#}pt) extends past the page height ({state.Page.Height:0.#}pt) and may clip."
                : continuation is null
                    ? $"Floating table placed out of flow at ({originX:0.#}, {topY:0.#})pt, " +
                      $"size {measuredWidth:0.#}x{measuredHeight:0.#}pt."
                    : $"Floating table placed out of flow at ({originX:0.#}, {topY:0.#})pt, " +
                      $"whole size {measuredWidth:0.#}x{measuredHeight:0.#}pt; fragments at row boundaries onto the following page(s).",
            table.SourcePath));

        // The continuation keeps this landing's origin and width, plus whether it was narrow, so
        // every later fragment stacks at the same x and keeps the same wrap rule however the flow
        // has moved.
        var onward = continuation is null
            ? null
            : new FloatContinuation(continuation, originX, availableWidth, pos.FromText, !needsFreshPage);
        return new Placement(floatingFrame, floorExtension, sideWrapZone, cellAnchors) { Continuation = onward };
    }

    /// <summary>
    /// Stacks one fragment of a split floating table at the same landing the first
    /// fragment declared — the flow moved on (before, during or after it) since then,
    /// so its own landing resolution is the stale <c>state.CursorY</c>/<c>FloatFloor</c>
    /// reads a shared helper would take. On the current page while its bottom still fits
    /// the body, on the next column/page otherwise — off-page is the same region a
    /// deferred floating table lands on.
    /// </summary>
    public static Placement PlaceContinuation(
        FloatContinuation continuation, PageFlowSnapshot state, int floatOrder, LayoutContext ctx,
        FootnoteReserver reserver)
    {
        // A continuation fragment always starts at the body top, so its budget is the whole usable
        // body height of the page it lands on.
        var budget = state.EffectiveBottom - state.BodyTop;
        // Rows resume from the saved layout state, and the x and width come from the first
        // fragment, not from this page's snapshot.
        var (frame, cellAnchors, next) = continuation.Next.LayOutFloatRows(
            continuation.OriginX, state.BodyTop, continuation.AvailableWidth, budget,
            ctx, reserver);
        var bounds = FloatResolver.ExpandWrapBounds(frame.Bounds, continuation.FromText);
        var floatingFrame = new FloatingTableFrame(frame, FloatingLayer.InFrontOfText, floatOrder, bounds);
        // Narrow is carried from the first fragment instead of re-tested, so every fragment of one
        // table wraps the same way.
        var (floorExtension, sideWrapZone) = FloatingTableExclusion.ForFragment(bounds, continuation.Narrow, next is not null, state.Page);
        // The state is copied with only the next-row layout replaced, and the chain stops when a
        // fragment lays its last row.
        return new Placement(floatingFrame, floorExtension, sideWrapZone, cellAnchors)
        {
            Continuation = next is null ? null : continuation with { Next = next },
        };
    }

    /// <summary>
    /// Places a floating table anchored inside a cell story: the story's own
    /// column — band left edge and text width — clamps the table's position and width, and
    /// <paramref name="cursorY"/> is the story paragraph's left cursor (painting is down-only,
    /// like a million-point table's out-of-flow frame). Returns the table
    /// box's natural top-left (in the cell's absolute frame) and its cell-clipped frame.
    /// </summary>
    /// <remarks>
    /// Differs from <see cref="TryPlace"/> only in the containing box: a margin/column
    /// anchor resolves to the story column, a page anchor passes through. Total on any
    /// xAnchor — the cell DSL's closed Section bucket reserves a
    /// table float's own band the same way.
    /// </remarks>
    public static (TableFrame Frame, IReadOnlyList<AnchorPlacement> Forward) PlaceInStory(
        TableModel original,
        TablePosition pos,
        PageSetup page,
        double containerX,
        double contentWidth,
        double cursorY,
        LayoutOptions options,
        IBlockFlow flow,
        LayoutContext ctx,
        CellContainerFrames? cell = null) =>
        StoryFloatingTablePlacer.Place(original, pos, page, containerX, contentWidth, cursorY, options, flow, ctx, cell);

    /// <summary>
    /// Reports whether a floating table anchors to the cell's right page edge.
    /// </summary>
    internal static bool IsCellStoryFloat(TablePosition pos) => FloatingTableAnchoring.IsCellStoryFloat(pos);

    /// <summary>
    /// Pairs a cell-story float's landing x-frame with its width.
    /// </summary>
    internal static CellContainerFrames CellStoryFrames(double x, double width, double y)
        => StoryFloatingTablePlacer.CellStoryFrames(x, width, y);

    /// <summary>
    /// Sizes and places a cell-story float.
    /// </summary>
    internal static double ResolveCellFloatOriginX(
        TableModel table, TablePosition pos, PageSetup page,
        double bandX, double bandWidth, double y, double width,
        List<Diagnostic> diagnostics)
        => StoryFloatingTablePlacer.ResolveCellFloatOriginX(table, pos, page, bandX, bandWidth, y, width, diagnostics);

    /// <summary>
    /// Detects an offset whose vertical position is not <c>text</c>/<c>margin</c>/<c>line</c>/<c>default</c>.
    /// </summary>
    internal static bool IsOffsetBelowTextAnchor(TablePosition pos) => FloatingTableAnchoring.IsOffsetBelowTextAnchor(pos);

    /// <summary>
    /// Reports whether a float's resolved vertical position departs from its landing's axis.
    /// </summary>
    internal static bool IsVerticallyDisplaced(TablePosition pos) => FloatingTableAnchoring.IsVerticallyDisplaced(pos);

    /// <summary>
    /// Classifies when a float-floor escape of a trailing empty paragraph is surfaced
    /// (div-wrapping walk).
    /// </summary>
    internal static bool EmptyParagraphEscapesFloatFloor(
        DocumentBlock block, double columnX, double columnWidth, double naturalY,
        IReadOnlyList<FloatingTableFrame> floatingTables)
        => FloatingTableExclusion.EmptyParagraphEscapesFloor(block, columnX, columnWidth, naturalY, floatingTables);
}
