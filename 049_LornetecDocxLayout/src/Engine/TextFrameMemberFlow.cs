using Lornetec.Docx.Layout.Model;

namespace Lornetec.Docx.Layout.Engine;

/// <summary>
/// Flows the <c>w:framePr</c> members of one frame through the shared block layout —
/// the inside of a frame and the rectangle one measures — and reads the width a
/// centred or right-aligned frame is shrink-wrapped to.
/// </summary>
/// <remarks>
/// <c>BlockLayout</c> is created fresh for every member, so each member is laid out as its
/// own block. The first member lays out as the top of the container; every later member
/// knows the container already holds content.
/// </remarks>
internal static class TextFrameMemberFlow
{
    /// <summary>
    /// The laid-out members of a frame, the right edge of their content, the bottom of the
    /// stack and the vertical extent of the lines they paint.
    /// </summary>
    internal readonly record struct Placement(
        List<BlockFrame> Frames,
        double RightEdge,
        double Bottom,
        double InkTop,
        double InkBottom,
        IReadOnlyList<AnchorPlacement>? Anchors);

    /// <summary>
    /// Lays the members top to bottom from an originating reference and reports the rectangle
    /// they actually paint.
    /// </summary>
    /// <remarks>
    /// <para>
    /// The paint bounds are the union of every line box across every member, not
    /// <c>[topY, Bottom]</c>: a line's box can extend either side of the line advance, so
    /// the bounds derive from the lines, not from the origin and the advance sum.
    /// </para>
    /// <para>
    /// <paramref name="forcedAlignment"/> supersedes every member's own alignment when given.
    /// </para>
    /// </remarks>
    internal static Placement FlowMembers(
        IReadOnlyList<ParagraphModel> members,
        double originX,
        double width,
        double topY,
        double initialPendingAfter,
        TextAlignment? forcedAlignment,
        double defaultTabStop,
        LayoutOptions options,
        IBlockFlow flow,
        LayoutContext ctx)
    {
        var frames = new List<BlockFrame>(members.Count);
        double y = topY, pendingAfter = initialPendingAfter;
        double rightEdge = originX;
        // Infinite seeds let the first line's box set both bounds; if no line is seen, inkTop
        // stays infinite and the result collapses onto topY.
        double inkTop = double.PositiveInfinity, inkBottom = double.NegativeInfinity;

        List<AnchorPlacement>? anchors = null;
        bool placedContent = false;
        foreach (var member in members)
        {
            // TextFrame is cleared so the member lays out as ordinary inline text rather than as
            // another frame, and the forced alignment replaces the member's own.
            var inFrame = member with
            {
                Properties = member.Properties with
                {
                    TextFrame = null,
                    Alignment = forcedAlignment ?? member.Properties.Alignment,
                },
            };
            // The band height is unbounded and placement unpaginated, so a frame's members are
            // never split across pages here.
            var laid = BlockLayout.Create(inFrame, defaultTabStop, options, flow).LayOut(
                new LayoutBand(originX, y, width), double.PositiveInfinity,
                BlockPlacement.Unpaginated with
                {
                    PrecedingSpaceAfter = pendingAfter,
                    ContainerTop = !placedContent,
                    ContainerHasContent = placedContent,
                },
                ctx);

            // Only a paragraph frame carries lines and a flow band; any other result cannot be
            // restacked, so the whole flow fails.
            if (laid.Frame is not ParagraphFrame text)
                throw new InvalidOperationException(
                    $"A w:framePr member laid out to '{laid.Frame?.GetType().Name ?? "no frame"}' rather than a paragraph frame; the frame's member stack cannot be built from it.");

            // The frame is rebuilt around the original member so later stages see the paragraph's
            // real TextFrame and alignment, not the in-frame copy.
            frames.Add(new ParagraphFrame(member, text.Bounds, text.ParagraphLines)
            {
                FlowBand = text.FlowBand,
                ShadingSpaceAfter = text.ShadingSpaceAfter,
            });
            // rightEdge starts at originX, so an empty member list or lines ending left of the
            // origin yield a zero width later.
            rightEdge = Math.Max(rightEdge, BlockFlow.ContentRightEdge(text));
            foreach (var line in text.ParagraphLines)
            {
                inkTop = Math.Min(inkTop, line.Bounds.Y);
                inkBottom = Math.Max(inkBottom, line.Bounds.Y + line.Bounds.Height);
            }

            if (laid.Anchors.Count > 0)
                (anchors ??= []).AddRange(laid.Anchors);
            y += laid.Height;
            // Each member's trailing space-after is handed to the next one, which resolves it
            // against its own space-before.
            pendingAfter = laid.TrailingSpaceAfter;
            placedContent = true;
        }

        // With no member carrying a line, the paint bounds collapse onto the top.
        return double.IsInfinity(inkTop)
            ? new Placement(frames, rightEdge, y, topY, topY, anchors)
            : new Placement(frames, rightEdge, y, inkTop, inkBottom, anchors);
    }

    /// <summary>
    /// The narrowest frame extent that holds <paramref name="members"/> laid start-aligned in
    /// the band, positioned inside the band for a centred or right-aligned frame.
    /// </summary>
    internal static (double X, double Width) ShrinkWrap(
        IReadOnlyList<ParagraphModel> members,
        TextAlignment alignment,
        double bandX,
        double bandWidth,
        double topY,
        double initialPendingAfter,
        double defaultTabStop,
        LayoutOptions options,
        IBlockFlow flow,
        LayoutContext ctx)
    {
        // Start, justified or any other alignment is rejected rather than ignored.
        if (alignment is not (TextAlignment.Center or TextAlignment.End))
            throw new ArgumentOutOfRangeException(nameof(alignment), alignment,
                $"A w:framePr frame is shrink-wrapped only for xAlign center/right; every other frame keeps the full anchor band.");

        // Members are measured start-aligned on a scratch context, so the trial pass leaves the
        // real context untouched and the widest line is read directly.
        var laid = FlowMembers(members, bandX, bandWidth, topY, initialPendingAfter,
            TextAlignment.Start, defaultTabStop, options, flow, ctx.CreateScratch());
        // Clamped so content wider than the band still fits it: a right edge of 130 in a band at
        // 10 and 100 wide gives 100, not 120.
        var width = Math.Clamp(laid.RightEdge - bandX, 0, bandWidth);
        // With a band at 10, 100 wide and a 40-wide frame, centring gives x = 40 and right
        // alignment gives x = 70.
        var x = alignment == TextAlignment.Center
            ? bandX + (bandWidth - width) / 2
            : bandX + bandWidth - width;
        return (x, width);
    }
}
