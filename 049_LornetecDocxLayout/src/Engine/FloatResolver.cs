using Lornetec.Docx.Layout.Model;

namespace Lornetec.Docx.Layout.Engine;

internal static class FloatResolver
{
    /// <summary>
    /// Resolves one anchored object to its page position and wrap footprint.
    /// <paramref name="suppressFlowRelativeClamp"/> is set only when the caller has proven the flow
    /// band below the top margin is genuinely free — the legacy standalone-paragraph path does not,
    /// because its text shares the column.
    /// </summary>
    public static FloatingObjectFrame Resolve(
        AnchoredObject obj,
        int documentOrder,
        PageSetup page,
        double columnX,
        double columnWidth,
        in AnchorPlacement anchor,
        List<Diagnostic> diagnostics,
        LayoutCompatibility? compat = null,
        bool suppressFlowRelativeClamp = false)
    {
        (double width, double height) = EffectiveSize(obj, page, columnX, columnWidth, in anchor);

        double x, y;
        if (obj.SimplePosition)
        {
            // simplePos is absolute from the page's top-left corner (ECMA-376 20.4.2.13).
            x = obj.SimpleXPoints;
            y = obj.SimpleYPoints;
        }
        else
        {
            // A known cell's content box replaces the column as the horizontal frame; the cell
            // itself goes in only when the object lays out in its cell.
            var references = new FloatReferenceFrames(
                page,
                ColumnX: anchor.ContainerX ?? columnX,
                ColumnWidth: anchor.ContainerWidth ?? columnWidth,
                MarkerX: anchor.MarkerX,
                AnchorLine: anchor.AnchorLine,
                ParagraphBoxTop: anchor.ParagraphBoxTop,
                Cell: obj.LayoutInCell ? anchor.Container : null);

            var origin = references.Origin(
                obj.Horizontal,
                obj.Vertical,
                width,
                height,
                obj.SourcePath,
                diagnostics,
                effectExtent: obj.EffectExtent,
                relativeWidth: obj.RelativeSize is { WidthPercent: > 0 });
            (x, y) = origin;
            // When the caller sets suppressFlowRelativeClamp, compat is passed as null, which
            // makes the clamp return y unchanged.
            y = ClampFlowRelativeTop(obj, page, suppressFlowRelativeClamp ? null : compat, y, diagnostics);
        }

        var bounds = new LayoutRect(x, y, width, height);
        // The footprint is built from the final bounds, so the top clamp above also moves the wrap
        // area.
        var footprint = FloatWrapFootprint.Expand(bounds, obj.Distances, obj.EffectExtent);
        // A behind-document object goes behind text when it has no wrap, or when compatibility
        // does not demand no-wrap; otherwise it stays in front.
        var layer = obj.BehindDoc && (obj.Wrap == FloatingWrap.None || compat?.BehindDocRequiresNoWrap != true)
            ? FloatingLayer.BehindText
            : FloatingLayer.InFrontOfText;

        FloatApproximations.ReportWrapContourApproximated(obj, diagnostics);
        FloatApproximations.ReportAutoFitExtentTrusted(obj, diagnostics);
        FloatApproximations.ReportParagraphFrameHeightApproximated(obj, diagnostics);
        // Measured against the paragraph's draw-time top, so a translated placement must carry
        // ParagraphTop along with the anchor line.
        FloatApproximations.ReportWrapAboveAnchorApproximated(obj, footprint, anchor.ParagraphTop, diagnostics);

        return new FloatingObjectFrame(obj, bounds, footprint, layer, obj.RelativeHeight, documentOrder);
    }

    /// <summary>
    /// The exclusion band's bottom: the object's height plus distT/distB, contour taken as the
    /// bounding box (<c>wrapTopAndBottom</c>). <c>null</c> without side wrap.
    /// </summary>
    public static double? BandBottom(AnchoredObject obj, FloatingObjectFrame frame) =>
        FloatWrapFootprint.BandBottom(obj, frame);

    /// <inheritdoc cref="FloatWrapFootprint.CapFloorAtPageBottom"/>
    public static double CapFloorAtPageBottom(double floor, PageSetup page) =>
        FloatWrapFootprint.CapFloorAtPageBottom(floor, page);

    /// <inheritdoc cref="FloatWrapFootprint.PageBottomFloor"/>
    public static double PageBottomFloor(PageSetup page) => FloatWrapFootprint.PageBottomFloor(page);

    /// <summary>
    /// The side the exclusion band applies to, or <c>null</c> when there is none. Left: text flows
    /// down the right. Right: down the left. Both: whichever remnant is usable. How a narrowed
    /// remnant is taken is configured; whether it is taken at all is the compatibility model's.
    /// </summary>
    public static WrapZone? SideZone(AnchoredObject obj, FloatingObjectFrame frame) =>
        FloatWrapFootprint.SideZone(obj, frame);

    /// <inheritdoc cref="FloatWrapFootprint.AnchorsSideWrapFloat"/>
    public static bool AnchorsSideWrapFloat(ParagraphModel paragraph, bool flowRelativeOnly = false) =>
        FloatWrapFootprint.AnchorsSideWrapFloat(paragraph, flowRelativeOnly);

    /// <inheritdoc cref="FloatWrapFootprint.HasUsableSideBand"/>
    public static bool HasUsableSideBand(
        AnchoredObject obj,
        FloatingObjectFrame frame,
        double bandX,
        double bandWidth,
        LayoutCompatibility compat,
        WrapZone? zone = null) =>
        FloatWrapFootprint.HasUsableSideBand(obj, frame, bandX, bandWidth, compat, zone);

    /// <inheritdoc cref="FloatWrapFootprint.UsableSideRemnant"/>
    public static double UsableSideRemnant(
        double wrapLeft,
        double wrapRight,
        FloatingWrapSide side,
        double bandX,
        double bandWidth) =>
        FloatWrapFootprint.UsableSideRemnant(wrapLeft, wrapRight, side, bandX, bandWidth);

    /// <summary>
    /// Resolves an object's top-left corner from its two independent position axes. Exposed so the
    /// layout tests can pin the quirk matrix directly.
    /// </summary>
    public static (double X, double Y) ResolveFloatOrigin(
        FloatingAnchorPosition horizontal,
        FloatingAnchorPosition vertical,
        double width,
        double height,
        PageSetup page,
        double columnX,
        double columnWidth,
        LayoutRect anchorLine,
        double markerX,
        double paragraphBoxTop,
        string sourcePath,
        List<Diagnostic> diagnostics,
        CellContainerFrames? cell = null,
        FloatingDistances effectExtent = default,
        bool relativeWidth = false)
    {
        var references = new FloatReferenceFrames(page, columnX, columnWidth, markerX, anchorLine, paragraphBoxTop, cell);
        return references.Origin(horizontal, vertical, width, height, sourcePath, diagnostics, effectExtent, relativeWidth);
    }

    /// <inheritdoc cref="FloatReferenceFrames.OriginX"/>
    public static double ResolveFloatOriginX(
        FloatingAnchorPosition horizontal,
        double width,
        PageSetup page,
        double columnX,
        double columnWidth,
        double markerX,
        string sourcePath,
        List<Diagnostic> diagnostics,
        CellContainerFrames? cell = null)
    {
        // The X-only path passes a default anchor line and zero paragraph top, so vertical
        // references here are meaningless.
        var references = new FloatReferenceFrames(page, columnX, columnWidth, markerX, default, 0, cell);
        return references.OriginX(horizontal, width, sourcePath, diagnostics);
    }

    /// <inheritdoc cref="FloatWrapFootprint.ExpandWrapBounds"/>
    public static LayoutRect ExpandWrapBounds(LayoutRect bounds, FloatingDistances distances) =>
        FloatWrapFootprint.ExpandWrapBounds(bounds, distances);

    /// <summary>
    /// An anchor's effective draw size: the percentage of its container, resolved to points.
    /// Identity when the anchor declares no relative size.
    /// </summary>
    private static (double Width, double Height) EffectiveSize(
        AnchoredObject obj,
        PageSetup page,
        double columnX,
        double columnWidth,
        in AnchorPlacement anchor)
    {
        double width = obj.WidthPoints, height = obj.HeightPoints;
        var relative = obj.RelativeSize;
        if (relative is null)
        {
            return (width, height);
        }

        // Unlike Resolve, this uses the raw column values, not the cell content box, unless the
        // object lays out in its cell.
        var references = new FloatReferenceFrames(
            page,
            ColumnX: columnX,
            ColumnWidth: columnWidth,
            MarkerX: anchor.MarkerX,
            AnchorLine: anchor.AnchorLine,
            ParagraphBoxTop: anchor.ParagraphBoxTop,
            Cell: obj.LayoutInCell ? anchor.Container : null);

        // Diagnostics from frame lookup during sizing go into this local list and are dropped;
        // Resolve reports its own when positioning.
        var diagnostics = new List<Diagnostic>();
        if (relative.WidthPercent is { } widthPercent
            && widthPercent > 0
            && relative.WidthFrom is { } horizontal)
        {
            // A width of 40 percent against a 450 pt frame gives 180 pt; a zero or missing percent
            // or missing reference frame keeps WidthPoints.
            width = references.HorizontalFrame(horizontal, obj.SourcePath, diagnostics).Span * widthPercent / 100.0;
        }

        if (relative.HeightPercent is { } heightPercent
            && heightPercent > 0
            && relative.HeightFrom is { } vertical)
        {
            // Height likewise falls back to HeightPoints when either the percent or its reference
            // frame is missing.
            height = references.VerticalFrame(vertical).Span * heightPercent / 100.0;
        }

        return (width, height);
    }

    /// <summary>
    /// ECMA-376 §20.4.2.11 "both" — the page margin is always on (14.3.9); flow text and floats in
    /// MS Word and LibreOffice both start at the top margin.
    /// </summary>
    private static double ClampFlowRelativeTop(
        AnchoredObject obj,
        PageSetup page,
        LayoutCompatibility? compat,
        double y,
        List<Diagnostic> diagnostics)
    {
        // The clamp applies only with compatibility mode 15 or higher, a side or top-and-bottom
        // wrap, a flow-relative vertical frame and a top above the margin; any failing test leaves
        // y as resolved.
        if (compat is null
            || compat.Mode < 15
            || obj.Wrap is not (FloatingWrap.Square or FloatingWrap.Tight or FloatingWrap.Through or FloatingWrap.TopAndBottom)
            || !FloatReferenceFrames.IsFlowRelativeVertical(obj.Vertical.RelativeFrom)
            || y >= page.MarginTop)
        {
            return y;
        }

        FloatApproximations.ReportFlowRelativeTopClamped(obj, diagnostics);
        // A top of 20 pt with a 72 pt margin becomes 72 pt; the height is kept, so the bottom
        // moves down by the same 52 pt.
        return page.MarginTop;
    }

    internal static bool IsFlowRelativeVertical(FloatingRelativeFrom from) =>
        FloatReferenceFrames.IsFlowRelativeVertical(from);
}
