using Lornetec.Docx.Layout.Model;

namespace Lornetec.Docx.Layout.Engine;

// ---------------------------------------------------------------------------------
// FloatApproximations: approximations the floating-object support makes, surfaced
// as info diagnostics rather than silently.
// ---------------------------------------------------------------------------------
internal static partial class FloatApproximations
{
    // OOXML wrapTight / wrapThrough carry a wrapPolygon. Tight wrapping without a
    // polygon, and through wrapping always, side-wrap on the object's rectangle and
    // are reported here.
    public static void ReportWrapContourApproximated(AnchoredObject obj, List<Diagnostic> diagnostics)
    {
        switch (obj.Wrap)
        {
            // Tight wrap with a polygon is not reported here; through wrap is reported whether or
            // not it has a polygon.
            case FloatingWrap.Tight when obj.WrapPolygon is null:
                diagnostics.Add(WrappedRectangleApproximation(
                    "floating-tight-wrap-approximated", "tight", obj.SourcePath));
                break;
            case FloatingWrap.Through:
                diagnostics.Add(WrappedRectangleApproximation(
                    "floating-through-wrap-approximated", "through", obj.SourcePath));
                break;
        }
    }

    // A declared auto-fit height is honoured: the box height is fit to the laid-out
    // story content, overriding the declared extent. The diagnostic keeps the
    // deviation legible.
    public static void ReportAutoFitExtentTrusted(AnchoredObject obj, List<Diagnostic> diagnostics)
    {
        if (!obj.AutoFitHeight)
        {
            return;
        }

        diagnostics.Add(new Diagnostic(
            "floating-textbox-autofit-extent-trusted",
            DiagnosticSeverity.Info,
            "Auto-fit-to-text is declared; the box height is fit to the laid-out story content (top/bottom insets included), overriding the declared extent and any relative height.",
            obj.SourcePath));
    }

    // ---- shared wrap/geometry diagnostics ---------------------------------
    // A paragraph-relative vertical frame's height is approximated by the whole
    // content-area height. Reported only when that height actually enters the Y math:
    // a vertical position that consumes the frame height, or a relative height
    // measured from such a frame.
    public static void ReportParagraphFrameHeightApproximated(AnchoredObject obj, List<Diagnostic> diagnostics)
    {
        // Frames that resolve to concrete geometry never trigger the note, even for bottom or
        // centre placement.
        var verticalConsumesHeight = ResolvesToParagraphFrame(obj.Vertical.RelativeFrom)
                                     && VerticalPositionConsumesHeight(obj.Vertical);
        // A relative height only counts when it is positive and measured from a frame that
        // resolves to the paragraph.
        var verticalUsesHeightPercentage = obj.RelativeSize is
        {
            HeightPercent: not null and > 0, HeightFrom: { } hf
        } && ResolvesToParagraphFrame(hf);
        if (!(verticalConsumesHeight || verticalUsesHeightPercentage))
        {
            return;
        }

        diagnostics.Add(new Diagnostic(
            "floating-paragraph-frame-height-approximated",
            DiagnosticSeverity.Info,
            "A paragraph-relative vertical frame's HEIGHT is consumed (bottom/centre/percentage placement or relative height), but this engine approximates the paragraph height by the whole content-area height; the true paragraph height needs the Phase-5 iterative reflow, so the float may be placed differently from Word.",
            obj.SourcePath));
    }

    // Bottom and centre alignment and a percentage offset are measured against the frame's
    // height; a top alignment or an absolute offset is not.
    private static bool VerticalPositionConsumesHeight(FloatingAnchorPosition vertical) =>
        vertical.Alignment is FloatingAlignment.Bottom or FloatingAlignment.Center
        || vertical.OffsetPercent.HasValue;

    // Page, margin, line and the four side-of-the-page/margin frames (top/bottom/
    // inside/outside margin) resolve to concrete geometry; everything else is
    // treated as the paragraph frame.
    internal static bool ResolvesToParagraphFrame(FloatingRelativeFrom from) => from is not
        (FloatingRelativeFrom.Page
            or FloatingRelativeFrom.Margin
            or FloatingRelativeFrom.Line
            or FloatingRelativeFrom.TopMargin
            or FloatingRelativeFrom.BottomMargin
            or FloatingRelativeFrom.InsideMargin
            or FloatingRelativeFrom.OutsideMargin);

    // Inside/outside alignment or margin frames are resolved to a fixed edge without
    // page-parity mirroring.
    public static void ReportInsideOutsideApproximated(FloatingAnchorPosition horizontal,
        FloatingAnchorPosition vertical, string? sourcePath, List<Diagnostic> diagnostics)
    {
        // Either axis alone is enough to report; one diagnostic covers both axes.
        var alignmentUsesSide = horizontal.Alignment is FloatingAlignment.Inside
            or FloatingAlignment.Outside
                                || vertical.Alignment is FloatingAlignment.Inside
                                    or FloatingAlignment.Outside;
        var positionFromIs = horizontal.RelativeFrom is FloatingRelativeFrom.InsideMargin
            or FloatingRelativeFrom.OutsideMargin
                             || vertical.RelativeFrom is FloatingRelativeFrom.InsideMargin
                                 or FloatingRelativeFrom.OutsideMargin
            ;
        if (!alignmentUsesSide && !positionFromIs)
        {
            return;
        }

        diagnostics.Add(new Diagnostic(
            "floating-inside-outside-approximated",
            DiagnosticSeverity.Info,
            "Inside/outside alignment or margin frame is approximated as a fixed left/right (or top/bottom) edge without page-parity mirroring (verso mirroring is a later phase).",
            sourcePath));
    }

    // Character-relative horizontal: falls back to the anchor marker x.
    public static void ReportCharacterFrameFallback(string? sourcePath, List<Diagnostic> diagnostics)
        => diagnostics.Add(new Diagnostic(
            "floating-position-unsupported",
            DiagnosticSeverity.Info,
            "Character-relative horizontal position fell back to the anchor marker x (no character box resolved yet).",
            sourcePath));

    // A paragraph/line-relative displacing float lifted above the page top text margin
    // by a negative vertical offset is clamped down to the top margin; reported as an
    // info diagnostic.
    public static void ReportFlowRelativeTopClamped(AnchoredObject obj, List<Diagnostic> diagnostics)
        => diagnostics.Add(new Diagnostic(
            "floating-object-off-page-clamped",
            DiagnosticSeverity.Info,
            "A paragraph/line-relative displacing-wrap float's top was lifted above the page top text margin by a negative positionV offset; Word 2013+ confines it to the top margin, so the resolved top was clamped down.",
            obj.SourcePath));

    // The wrap band starts above the paragraph's own top: Word wraps preceding text
    // around the float, which this engine does not re-lay out; reported as a deviation.
    public static void ReportWrapAboveAnchorApproximated(AnchoredObject obj, LayoutRect wrapBounds,
        double paragraphTop, List<Diagnostic> diagnostics)
    {
        // Wrap kinds outside this set never displace text, so a band above the anchor does not
        // matter for them.
        var isDisplacing = obj.Wrap is FloatingWrap.Square
            or FloatingWrap.TopAndBottom
            or FloatingWrap.Tight
            or FloatingWrap.Through;
        // The 1.0 tolerance keeps small rounding differences above the paragraph top from raising
        // the note.
        if (!isDisplacing || wrapBounds.Y >= paragraphTop - 1.0)
        {
            return;
        }

        diagnostics.Add(new Diagnostic(
            "floating-wrap-above-anchor-approximated",
            DiagnosticSeverity.Info,
            "A wrap-producing float's band starts above text this engine has already placed (a preceding block, or — for topAndBottom — earlier lines of the anchor paragraph); Word re-wraps that preceding text around it, which this engine does not yet (the Phase-C retroactive re-layout).",
            obj.SourcePath));
    }

    // Shared message for wraps that side-wrap on the object's rectangle instead of
    // its contour.
    private static Diagnostic WrappedRectangleApproximation(string kind, string whatWrapsAs, string? sourcePath)
        => new(
            kind,
            DiagnosticSeverity.Info,
            $"'{whatWrapsAs}' wrap side-wraps text around the RECTANGULAR wrap bounds; the declared contour/polygon is approximated by that rectangle (true contours are a later phase).",
            sourcePath);
}

// ---------------------------------------------------------------------------------
// FloatBand: one resolved displacing-float wrap exclusion — the vertical band
// [Top, Bottom] it occupies and its horizontal extent [Left, Right]. Contour marks
// a band shaped by a wrap contour, which SnapBelow can be told to ignore.
// ---------------------------------------------------------------------------------
internal readonly record struct FloatBand(double Top, double Bottom, double Left, double Right,
    bool Contour);

// ---------------------------------------------------------------------------------
// FloatBandSnapper: shared "snap content below a float" policy.
// ---------------------------------------------------------------------------------
internal static class FloatBandSnapper
{
    // Whether a float's [left, right) OVERLAPS the column at all (with epsilon).
    internal static bool OverlapsColumn(double left, double right, ColumnBand column)
        => left < column.X + column.Width - 0.01 && right > column.X + 0.01;

    // Returns the float's bottom Y (repeatedly) if the block would start inside a float's
    // band that overlaps the column, otherwise the block's intended top Y. Contour bands
    // are skipped when `includeContourBands` is false.
    internal static double SnapBelow(IReadOnlyList<FloatBand> floatBands, ColumnBand columnBand,
        double top, bool includeContourBands = true)
    {
        // With no bands there is nothing to avoid, and the top is returned untouched.
        if (floatBands.Count == 0)
        {
            return top;
        }

        // The scan repeats until a full pass moves nothing, because dropping below one band can
        // land inside another band that was checked earlier in the list.
        bool moved;
        do
        {
            moved = false;
            foreach (var (floatTop, floatBottom, floatLeft, floatRight, contour) in floatBands)
            {
                if (contour && !includeContourBands)
                {
                    continue;
                }

                // The band is treated as half-open: a top exactly at the band bottom, within 0.01,
                // counts as already clear, which keeps the loop from snapping forever.
                if (OverlapsColumn(floatLeft, floatRight, columnBand)
                    && top >= floatTop - 0.01 && top < floatBottom - 0.01)
                {
                    top = floatBottom;
                    moved = true;
                }
            }
        } while (moved);

        return top;
    }

    // Finds the nearest float band that starts below `top` and overlaps the column, and
    // measures the table's first fragment on scratch state. Returns true (with that band's
    // bottom) when the first fragment reaches into the band and the band ends below `top`.
    internal static bool StraddledBandBelow(IReadOnlyList<FloatBand> floatBands,
        LayoutContext ctx, ColumnBand columnBand, double effectiveBottom, double top,
        TableBlockLayout table, out double bandBottom)
    {
        bandBottom = 0;
        var bandTop = double.MaxValue;
        var nearestBottom = 0.0;
        foreach (var (floatTop, floatBottom, floatLeft, floatRight, _) in floatBands)
        {
            // Only bands starting strictly below the top are considered, and the one with the
            // smallest top wins, so a band the block already sits in is ignored here.
            if (floatTop > top + 0.01
                && floatTop < bandTop
                && OverlapsColumn(floatLeft, floatRight, columnBand))
            {
                bandTop = floatTop;
                nearestBottom = floatBottom;
            }
        }

        if (bandTop == double.MaxValue)
        {
            return false; // no band ahead
        }

        var firstFragment = MeasureFirstFragmentExtent(ctx, columnBand, effectiveBottom, table,
            top);
        // When the first fragment ends at or above the band top, within 0.01, the table fits
        // before the band and no move is needed.
        if (top + firstFragment <= bandTop + 0.01)
        {
            return false; // the first fragment ends above the band
        }

        bandBottom = nearestBottom;
        // A band that ends at or above the top does not count as straddled.
        return bandBottom > top + 0.01;
    }

    internal static double MeasureFirstFragmentExtent(LayoutContext ctx, ColumnBand columnBand,
        double effectiveBottom, IBlockLayout layout, double top)
        => MeasureFirstFragmentExtent(ctx,
            new LayoutBand(columnBand.X, top, columnBand.Width), effectiveBottom, layout).NextCursorY
            - top;

    internal static double MeasureFirstFragmentWidth(LayoutContext ctx, LayoutBand band,
        double effectiveBottom, IBlockLayout layout)
        => MeasureFirstFragmentExtent(ctx, band, effectiveBottom, layout).Frame?.Bounds.Width ?? 0;

    private static FragmentResult MeasureFirstFragmentExtent(LayoutContext ctx, LayoutBand band,
        double effectiveBottom, IBlockLayout layout)
    {
        // The measurement runs on scratch state and shares only the active grid, so the real
        // context is not advanced.
        var previewCtx = ctx.CreateScratch();
        previewCtx.ActiveGrid = ctx.ActiveGrid;
        // Laying out changes the block's continuation state; the snapshot restores it even when
        // layout throws, so a measurement leaves no trace.
        var previewSnapshot = BlockContinuationSnapshot.Capture(layout);
        try
        {
            // The available height is floored at 1.0, so a band at or below the bottom still lays
            // out a first fragment.
            return layout.LayOut(band, Math.Max(1.0, effectiveBottom - band.Y),
                BlockPlacement.Unpaginated, previewCtx);
        }
        finally
        {
            previewSnapshot?.RestoreInto();
        }
    }
}
