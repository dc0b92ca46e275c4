using System.Collections.Generic;
using Lornetec.Docx.Layout.Model;

namespace Lornetec.Docx.Layout.Engine;

/// <summary>
/// Wires a table cell's side-wrap floats into the cell's own flow. Floats with a flow-relative
/// vertical position resolve against the cell's content frame and grow the cell's wrap zones.
/// Other displacing floats have their wrap dropped and are reported.
/// </summary>
internal sealed partial class CellFloatWrap
{
    private readonly FloatWrapContext _context;

    private CellFloatWrap(FloatWrapContext context)
    {
        _context = context;
    }

    /// <summary>
    /// A cell whose container frames are known resolves flow-relative floats against its own
    /// content frame, which lies inside the body, so the page top-margin clamp is not applied.
    /// </summary>
    private static bool SuppressesFlowRelativeClamp(LayoutContext ctx) => ctx.CellFloatFrames is not null;

    /// <summary>
    /// The cell flow's float wiring. It is null outside a cell's content, without a float page,
    /// or for a zero-width content band.
    /// </summary>
    public static CellFloatWrap Create(LayoutContext ctx, double x, double width)
    {
        // Without a cell flow, a float page or a positive width there is nothing to resolve floats
        // against, so the cell flows with no wrap wiring.
        if (ctx == null || ctx.CellContentDepth <= 0 || ctx.CellFloatPage is not { } page || width <= 0)
        {
            return null;
        }

        // One zone set is shared across every block of this cell pass, so zones from earlier
        // blocks keep displacing later ones.
        return new CellFloatWrap(new FloatWrapContext(page, x, width, new WrapZoneSet())
        {
            SuppressFlowRelativeClamp = SuppressesFlowRelativeClamp(ctx),
            CellFrames = ctx.CellFloatFrames,
        });
    }

    /// <summary>
    /// The wrap context the flow hands a paragraph. It is null for a non-paragraph block, or when
    /// neither the cell's zones nor the paragraph's own side-wrap floats apply.
    /// </summary>
    public FloatWrapContext For(DocumentBlock block)
    {
        var paragraph = block as ParagraphModel;
        // A paragraph with no zones yet still gets the context if it anchors its own side-wrap
        // float, so that float can wrap its own text.
        if (paragraph == null
            || (_context.PageZones.Count <= 0 && !FloatResolver.AnchorsSideWrapFloat(paragraph, false)))
        {
            return null;
        }

        return _context;
    }

    /// <summary>Grows the cell's zone set with the floats a block's flow just laid.</summary>
    public void Grow(IReadOnlyList<AnchorPlacement> anchors, LayoutContext ctx)
    {
        if (anchors.Count == 0)
        {
            return;
        }

        List<Diagnostic> floatDiagnostics = null;
        foreach (var anchor in anchors)
        {
            // Anchors already carrying a container X, and floats without wrap, never displace cell
            // text and are skipped silently.
            if (anchor.ContainerX.HasValue || anchor.Object.Wrap == FloatingWrap.None)
            {
                continue;
            }

            // A page- or margin-relative vertical position would not move with the cell's content,
            // so its wrap is dropped and reported.
            if (!FloatResolver.IsFlowRelativeVertical(anchor.Object.Vertical.RelativeFrom))
            {
                RecordAnchorDiscarded(anchor.Object, ctx);
                continue;
            }

            // Resolution uses the cell's content band as the column; Localise swaps in the cell's
            // container frames when they are known.
            var floatFrame = FloatResolver.Resolve(anchor.Object, 0, _context.Page,
                _context.ColumnX, _context.ColumnWidth,
                Localise(anchor, _context.CellFrames), floatDiagnostics ??= new List<Diagnostic>(),
                ctx.Compatibility, _context.SuppressFlowRelativeClamp);
            if (FloatResolver.SideZone(anchor.Object, floatFrame) is { } zone)
            {
                _context.PageZones.Add(zone);
            }
            else
            {
                // A float that yields no side zone (for example topAndBottom) cannot be confined
                // to the cell, so it is reported as discarded.
                RecordAnchorDiscarded(anchor.Object, ctx);
            }
        }
    }

    /// <summary>
    /// The lowest bottom of the displacing, flow-relative floats a cell's anchors carry, resolved in
    /// the cell's container frames. When the compatibility profile lets cell floats floor the row,
    /// a float with a side-wrap zone counts that zone's bottom. Otherwise the float's wrap bounds
    /// count. It is null when nothing qualifies or the cell has no float page or content width.
    /// </summary>
    public static double? WrapFloor(IReadOnlyList<AnchorPlacement> anchors, LayoutContext ctx,
        in CellContainerFrames frames)
    {
        var columnX = frames.Content.X;
        var columnWidth = frames.Content.Width;
        // Same gating as Create: no anchors, no float page or zero width means no floor.
        if (anchors.Count == 0 || ctx.CellFloatPage is not { } page || columnWidth <= 0)
        {
            return null;
        }

        double? floor = null;
        List<Diagnostic> floatDiagnostics = null;
        var suppressClamp = SuppressesFlowRelativeClamp(ctx);
        foreach (var anchor in anchors)
        {
            // Unlike Grow, unqualified floats here are skipped without a diagnostic.
            if (anchor.ContainerX.HasValue || anchor.Object.Wrap == FloatingWrap.None
                || !FloatResolver.IsFlowRelativeVertical(anchor.Object.Vertical.RelativeFrom))
            {
                continue;
            }

            var floatFrame = FloatResolver.Resolve(anchor.Object, 0, page, columnX, columnWidth,
                anchor.WithContainer(in frames), floatDiagnostics ??= new List<Diagnostic>(),
                ctx.Compatibility, suppressClamp);
            double floatBottom;
            if (ctx.Compatibility.CellFloatWrapFloorsRow
                && FloatResolver.SideZone(anchor.Object, floatFrame) is { } zone)
            {
                floatBottom = zone.Bottom;
            }
            else
            {
                floatBottom = floatFrame.WrapBounds.Y + floatFrame.WrapBounds.Height;
            }

            // The floor is the largest bottom seen; for bottoms of 120 and 95 it ends at 120.
            floor = floor is { } f ? Math.Max(f, floatBottom) : floatBottom;
        }

        return floor;
    }

    private static AnchorPlacement Localise(
        in AnchorPlacement anchor, CellContainerFrames? frames) =>
        frames is { } f ? anchor.WithContainer(in f) : anchor;

    /// <summary>
    /// The catch-all discard notice for an anchored object whose vertical position the engine cannot
    /// resolve in the cell's local frame, or whose wrap it cannot confine to the cell.
    /// </summary>
    private static void RecordAnchorDiscarded(AnchoredObject anchor, LayoutContext ctx) =>
        ctx.AddDiagnosticOnce(new Diagnostic(
            "floating-cell-wrap-discarded",
            DiagnosticSeverity.Info,
            "A float anchored inside a table cell declares a displacing wrap this engine cannot confine to the " +
            "cell (topAndBottom, which needs a full-width band the cell flow does not model, or a page-/margin-" +
            "anchored vertical position, which would not travel with the cell's content when the row re-flows); " +
            "its wrap was dropped, so the cell's text may overlap it. Cell-local SIDE wrap (square/tight/through " +
            "with a flow-relative vertical position) is applied.",
            anchor.SourcePath));
}
