using Lornetec.Docx.Layout.Model;

namespace Lornetec.Docx.Layout.Engine;

/// <summary>
/// Places a rendered paragraph group's text-frame members as one composite. It resolves the
/// containing band from the frame's horizontal anchor, shrink-wraps a centre/right-aligned frame,
/// flows the members and reports the box's ink rect.
/// </summary>
internal static class BodyTextFramePlacer
{
    /// <summary>
    /// Places <paramref name="members"/> as one composite. The containing band follows the frame's
    /// horizontal anchor. A centre/right-aligned frame shrink-wraps within that band. Any other frame
    /// starts at its declared X offset and keeps its declared width, clipped to the band.
    /// </summary>
    /// <param name="flow">The enclosing flow context the members lay out in.</param>
    internal static Placement Place(
        System.Collections.Generic.IReadOnlyList<ParagraphModel> members,
        TextFrameProperties frameProps,
        double columnX,
        double columnWidth,
        double marginX,
        double marginWidth,
        PageSetup page,
        double anchorY,
        double precedingSpaceAfter,
        double defaultTabStop,
        LayoutOptions options,
        IBlockFlow flow,
        LayoutContext ctx)
    {
        // The containing band follows the horizontal anchor: a margin anchor takes the page
        // content area, a page anchor the whole page width, and anything else the column.
        var (hostX, hostWidth) = frameProps.HAnchor switch
        {
            TableAnchor.Margin => (marginX, marginWidth),
            TableAnchor.Page => (0d, page.Width),
            _ => (columnX, columnWidth),
        };
        // Only centre and right alignment shrink-wrap; any other alignment, or none, keeps the
        // offset-and-width placement below.
        var alignment = ParagraphFrameBuilder.FrameHorizontalAlignment(frameProps);
        var shrinkWraps = alignment is TextAlignment.Center or TextAlignment.End;
        // A declared width counts only for a frame that does not shrink-wrap, and only when
        // positive; zero or null means the frame takes the whole remaining band.
        var declaredWidth = !shrinkWraps && frameProps.WidthPoints is > 0 and var dw ? (double?)dw : null;
        double x, width;
        if (shrinkWraps)
        {
            // A centre/right-aligned frame is positioned by its ink, so it shrink-wraps within the host band.
            (x, width) = TextFrameMemberFlow.ShrinkWrap(
                members, alignment.Value, hostX,
                hostWidth, anchorY, precedingSpaceAfter, defaultTabStop, options, flow, ctx);
        }
        else
        {
            // The X offset is measured from the band's left edge, so a missing offset puts the
            // frame flush with the band.
            x = hostX + (frameProps.XOffsetPoints ?? 0);
            // An offset past the band's right edge leaves zero width, never negative; for example
            // a band at 72 of width 468 with offset 500 gives max(0, 540 - 572) = 0.
            var band = Math.Max(0, hostX + hostWidth - x);
            width = declaredWidth is { } w ? Math.Min(w, band) : band;
        }

        // Members of a start, centre or right frame flow start-aligned, since the frame itself
        // already carries the alignment; other alignments pass null so each member keeps its own.
        var memberAlignment = alignment is TextAlignment.Start or TextAlignment.Center or TextAlignment.End
            ? TextAlignment.Start
            : (TextAlignment?)null;
        var flowed = TextFrameMemberFlow.FlowMembers(
            members, x, width, anchorY, precedingSpaceAfter, memberAlignment, defaultTabStop, options, flow, ctx);
        // A declared width sets the rect width even when the ink is narrower; otherwise the width
        // runs from X to the rightmost ink, floored at zero.
        return new Placement(flowed.Frames,
            // The ink bounds (leading gap excluded).
            new LayoutRect(x, flowed.InkTop, declaredWidth ?? Math.Max(0, flowed.RightEdge - x),
                Math.Max(0, flowed.InkBottom - flowed.InkTop)), flowed.Anchors);
    }

    /// <summary>
    /// The outcome of placing a rendered paragraph group. It holds the frames the engine records,
    /// the box's ink rect and the anchored objects the members projected.
    /// </summary>
    internal readonly record struct Placement(
        System.Collections.Generic.IReadOnlyList<BlockFrame> Frames,
        LayoutRect Rect,
        System.Collections.Generic.IReadOnlyList<AnchorPlacement> Anchors);
}
