using Lornetec.Docx.Layout.Model;

namespace Lornetec.Docx.Layout.Engine;

/// <summary>
/// Lays out one story's block sequence downward through a band, producing the
/// block-frame tree and the extent consumed. It asks each block for its
/// width-aware height (per <c>BlockLayout.cs</c>) and advances a cursor; the
/// sequence first drops hidden paragraphs and merges run-in paragraphs.
///
/// A run of <c>w:framePr</c> paragraphs is flowed together as one text frame.
/// A <b>floating table</b> (<c>w:tblpPr</c>) in a header story, or in a cell
/// story whose float page applies, is placed by <c>FloatingTablePlacer</c> and
/// its anchors flow up to page level via the floating sink; in other stories it
/// is laid out in flow and a diagnostic is recorded. In a header/footer story
/// with a float page, top-and-bottom wrapped floats register wrap zones so the
/// text after them lays out past their bottom.
/// </summary>
internal sealed class BlockFlow : IBlockFlow
{
    /// <summary>
    /// Returns the frames and the height consumed below y. The height is the lower of the cursor
    /// (less any collapsed trailing after-space) and the bottom of any text-frame run, so a frame
    /// pinned below the flow still counts.
    /// </summary>
    public (IReadOnlyList<BlockFrame> Frames, double Height) Flow(
        IReadOnlyList<DocumentBlock> blocks,
        double x,
        double width,
        double y,
        double defaultTabStop,
        LayoutOptions options,
        LayoutContext ctx)
    {
        var frames = new List<BlockFrame>();
        var cursor = y;           // next block's top: accumulates each block's occupied height
        var collapsesWithAfter = 0.0;   // trailing space taken off the extent: a cell paragraph's after-autospacing under HTML auto-spacing
        var extentBottom = y;     // the extent's anchor: the lower of the cursor and any text-frame run's bottom
        var trailingSpaceAfter = 0.0;
        var hasFrame = false;     // at least one frame below the story top
        // Hidden paragraphs are removed before run-in merging, so a hidden paragraph never takes
        // part in a merge.
        blocks = RunInParagraphMerger.Merge(HiddenParagraphFilter.Remove(blocks), ctx.Document.Numbering, ctx.Compatibility.HtmlParagraphAutoSpacing);
        StoryFloatFrame? storyFloat = ctx.StoryFloatFrame is { } frame && ctx.CellContentDepth == 0 && (frame.Kind == FloatStoryKind.Header || ctx.Compatibility.FooterStoryFloatWrap)
            ? frame // a header float band always applies to this story; a footer band applies under the compatibility toggle
            : null;
        // A float page exists only for a header story, or a footer story under the compatibility
        // toggle, and only outside a table cell. Everything band-related below depends on it.
        var floatPage = storyFloat?.Page;
        // Footer stories consider only flow-relative vertical anchors when testing and reserving
        // floats.
        var floatStoryVertical = storyFloat?.Kind == FloatStoryKind.Footer;
        var wrapZones = floatPage is null ? null : new WrapZoneSet();
        // A footer's (or, under the compatibility toggle, a header's) top-and-bottom wrap float registers its
        // zone as a band across the content width, so the paragraphs after the float lay out past its bottom.
        var reserveStoryBands = storyFloat?.Kind == FloatStoryKind.Footer || (storyFloat?.Kind == FloatStoryKind.Header && ctx.Compatibility.HeaderStoryTopAndBottomWrap);
        var cellFloatWrap = CellFloatWrap.Create(ctx, x, width);
        for (var i = 0; i < blocks.Count; i++)
        {
            var block = blocks[i];
            if (block is ParagraphModel { Properties.TextFrame: { } group })
            {
                var memberEnd = TextFrameRun.End(blocks, i);
                var frameAnchor = ctx.FrameAnchor;
                // A frame anchored to the page or margin with an explicit offset is pinned to that
                // absolute position. It then ignores the cursor and the preceding after-space.
                var pinned = frameAnchor is { } && group is { VAnchor: TableAnchor.Page or TableAnchor.Margin, YOffsetPoints: { } };
                var frameY = pinned ? (group.VAnchor == TableAnchor.Page ? frameAnchor!.Value.PageTopY : frameAnchor!.Value.MarginTopY) + group.YOffsetPoints!.Value : cursor;
                var paragraphFrameVerticalSpacing = pinned ? 0 : trailingSpaceAfter;
                // A text-frame run never moves the cursor. It can only lower extentBottom, so the
                // blocks after it start where the run began.
                FlowTextFrameRun(blocks, i, memberEnd, x, width, frameY, paragraphFrameVerticalSpacing, group, defaultTabStop, options, ctx, frames, ref extentBottom);
                // Skip to the run's last member. The loop's increment then resumes at the first
                // block after the run.
                i = memberEnd;
                continue;
            }
            if (block is TableModel { Properties.Position: { } position } table)
            {
                // The test reads ctx.StoryFloatFrame directly instead of storyFloat. A header
                // float page applies here regardless of the footer toggle.
                if (ctx.StoryFloatFrame is { Kind: FloatStoryKind.Header, Page: { } headerPage } && ctx.CellContentDepth == 0)
                {
                    // Lay out the table where it falls to advance the cursor by its natural height, and place
                    // the floating table in its own absolute space.
                    var layout = BlockLayout.Create(table, defaultTabStop, options, this);
                    // Measured on a scratch context, so this in-flow pass adds no anchors or
                    // diagnostics to the real context. Only its height and trailing space are
                    // kept.
                    var natural = layout.LayOut(new LayoutBand(x, cursor, width), double.PositiveInfinity, BlockPlacement.Unpaginated with { PrecedingSpaceAfter = trailingSpaceAfter }, ctx.CreateScratch());
                    var anchored = FloatingTablePlacer.PlaceInStory(table, position, headerPage, x, width, cursor, options, this, ctx, null);
                    frames.Add(anchored.Item1);
                    if (anchored.Item2.Count > 0)
                        ctx.FloatSink?.AddRange(anchored.Item2);
                    // The cursor advances by the in-flow height, not by the placed table's bounds.
                    // The placed frame can sit anywhere in the band.
                    cursor += natural.Height;
                    extentBottom = Math.Max(extentBottom, cursor);
                    trailingSpaceAfter = natural.TrailingSpaceAfter;
                    hasFrame = true;
                    collapsesWithAfter = 0;
                    continue;
                }
                if (ctx.CellContentDepth > 0 && ctx.CellFloatPage is { } cellPage && FloatingTablePlacer.IsCellStoryFloat(position))
                {
                    // A cell-story floating table: the cursor moves past its bottom plus its bottom text distance.
                    var cellAnchored = FloatingTablePlacer.PlaceInStory(table, position, cellPage, x, width, cursor, options, this, ctx, FloatingTablePlacer.CellStoryFrames(x, width, cursor));
                    var cellTable = cellAnchored.Item1;
                    frames.Add(cellTable);
                    if (cellAnchored.Item2.Count > 0)
                        ctx.FloatSink?.AddRange(cellAnchored.Item2);
                    // Math.Max keeps the cursor from moving up when the placed table ends above
                    // it.
                    cursor = Math.Max(cursor, cellTable.Bounds.Y + cellTable.Bounds.Height + position.FromText.Bottom);
                    extentBottom = Math.Max(extentBottom, cursor);
                    // A floating table passes no after-space on to the next block.
                    trailingSpaceAfter = 0;
                    hasFrame = true;
                    collapsesWithAfter = 0;
                    continue;
                }
                // Reached only when neither placement applies. Control then falls through to
                // ordinary in-flow layout of the table.
                ctx.AddDiagnosticOnce(new Diagnostic("table-floating-story-unsupported", DiagnosticSeverity.Info, "A floating table (w:tblpPr) appears in a non-body story (footer/footnote/text-box, or a cell shape outside the measured text-anchored rule); Phase 1 lays it out in-flow unchanged there (out-of-flow placement there is a later phase).", table.SourcePath));
            }

            var placement = BlockPlacement.Unpaginated with
            {
                PrecedingSpaceAfter = trailingSpaceAfter,
                ContainerTop = !hasFrame,
                ContainerHasContent = hasFrame,
            };
            var paragraph = block as ParagraphModel;
            var reservesBand = reserveStoryBands && paragraph is not null && HostsTopAndBottomFloat(paragraph, floatStoryVertical);
            // Wrap context is attached only when there is something to wrap against: existing
            // zones, a side-wrap float anchored here, or a band this paragraph will reserve.
            if (floatPage is { } page && wrapZones is { } zones && paragraph is not null
                && (zones.Count > 0 || FloatResolver.AnchorsSideWrapFloat(paragraph, floatStoryVertical) || reservesBand))
            {
                if (reservesBand)
                {
                    // A scratch pass resolves the paragraph's own float anchors so their bands are in place
                    // before the paragraph itself lays out against them.
                    var probe = BlockLayout.Create(block, defaultTabStop, options, this).LayOut(
                        new LayoutBand(x, cursor, width),
                        double.PositiveInfinity,
                        placement with { Wrap = new FloatWrapContext(page, x, width, zones) { SuppressFlowRelativeClamp = true, FlowRelativeAnchorsOnly = floatStoryVertical } },
                        ctx.CreateScratch());
                    ReserveTopAndBottomBands(probe.Anchors, page, x, width, zones, floatStoryVertical);
                }
                placement = placement with { Wrap = new FloatWrapContext(page, x, width, zones) { SuppressFlowRelativeClamp = true, FlowRelativeAnchorsOnly = floatStoryVertical } };
            }
            else if (cellFloatWrap?.For(block) is { } cellWrap)
            {
                placement = placement with { Wrap = cellWrap };
            }

            // The real pass uses ctx, so anchors and diagnostics from this call do reach the
            // context.
            var result = BlockLayout.Create(block, defaultTabStop, options, this).LayOut(new LayoutBand(x, cursor, width), double.PositiveInfinity, placement, ctx);
            if (result.Anchors.Count > 0)
                ctx.FloatSink?.AddRange(result.Anchors);
            cellFloatWrap?.Grow(result.Anchors, ctx);
            if (result.Frame is { } blockFrame && BlockFrameEmission.ShouldEmit(block, blockFrame))
            {
                frames.Add(blockFrame);
                // A cell's terminator paragraph after a table still emits its frame. It adds no
                // height and resets the after-space to zero.
                if (ctx.CellContentDepth > 0 && CellTerminatorParagraph.IsPostTableTerminator(blocks, i))
                {
                    trailingSpaceAfter = 0;
                }
                else
                {
                    cursor += result.Height;
                    trailingSpaceAfter = result.TrailingSpaceAfter;
                    hasFrame = true;
                    // The after-space is remembered only for an after-autospacing paragraph inside
                    // a cell under HTML auto-spacing. It is subtracted from the final extent, so
                    // the cell does not grow by it.
                    collapsesWithAfter = ctx.CellContentDepth > 0 && ctx.Compatibility.HtmlParagraphAutoSpacing && block is ParagraphModel { Properties.AfterAutospacing: true }
                        ? result.TrailingSpaceAfter
                        : 0;
                }
            }
        }

        MarkFinalBlock(frames);
        // Example: y=100, cursor=160, collapsesWithAfter=6, extentBottom=170 → max(154,170)−100 =
        // 70.
        return (frames, Math.Max(cursor - collapsesWithAfter, extentBottom) - y);
    }

    private static void MarkFinalBlock(List<BlockFrame> frames)
    {
        // Only a trailing paragraph is marked. If the last frame is a table or other block, no
        // frame is flagged.
        if (frames.Count > 0 && frames[^1] is ParagraphFrame last)
            frames[^1] = last with { IsFinalBlockInStory = true };
    }

    private static bool HostsTopAndBottomFloat(ParagraphModel paragraph, bool flowRelativeOnly)
    {
        foreach (var inline in paragraph.Inlines)
        {
            // With flowRelativeOnly set, a float whose vertical position is not flow-relative does
            // not count as hosted.
            if (inline is FloatingAnchor { Object: { Wrap: FloatingWrap.TopAndBottom } anchored }
                && (!flowRelativeOnly || FloatResolver.IsFlowRelativeVertical(anchored.Vertical.RelativeFrom)))
                return true;
        }
        return false;
    }

    /// <summary>
    /// Registers each top-and-bottom wrap float's resolved wrap bounds as a band
    /// across the whole content width.
    /// </summary>
    private static void ReserveTopAndBottomBands(IReadOnlyList<AnchorPlacement> anchors, PageSetup page, double x, double width, WrapZoneSet zones, bool flowRelativeOnly)
    {
        List<Diagnostic>? diagnostics = null;
        foreach (var anchor in anchors)
        {
            // Line-relative floats are skipped. Their position comes from the line, so it cannot
            // be banded ahead of layout.
            if (anchor.Object is not { Wrap: FloatingWrap.TopAndBottom } || anchor.Object.Vertical.RelativeFrom == FloatingRelativeFrom.Line)
                continue;
            if (flowRelativeOnly && !FloatResolver.IsFlowRelativeVertical(anchor.Object.Vertical.RelativeFrom))
                continue;
            diagnostics ??= new List<Diagnostic>();
            var bounds = FloatResolver.Resolve(anchor.Object, 0, page, x, width, in anchor, diagnostics, null, false).WrapBounds;
            // The negated comparison also rejects NaN heights, not just zero and negative ones.
            if (!(bounds.Height <= 0))
                zones.Add(WrapZone.FromRect(new LayoutRect(x, bounds.Y, width, bounds.Height), FloatingWrapSide.Both));
        }
    }

    private void FlowTextFrameRun(
        IReadOnlyList<DocumentBlock> blocks,
        int start,
        int end,
        double x,
        double width,
        double y,
        double precedingSpaceAfter,
        TextFrameProperties group,
        double defaultTabStop,
        LayoutOptions options,
        LayoutContext ctx,
        List<BlockFrame> frames,
        ref double extentBottom)
    {
        if (group is { Wrap: TextFrameWrap.NotBeside or TextFrameWrap.Around or TextFrameWrap.Tight or TextFrameWrap.Through }
            && group.HAnchor is TableAnchor.Page or TableAnchor.Margin)
        {
            ctx.Diagnostics.Add(new Diagnostic("framePr-page-wrap-unsupported", DiagnosticSeverity.Info, "A page-/margin-anchored wrap-around w:framePr text frame reserves a wrap band in Word (positioned at its hAnchor origin, neighbouring text pushed aside by the frame width + hSpace); Phase 1 places it inline at the cursor with no band, so the frame and the text that should wrap beside it may overlap (band reservation + page-anchored origin are a later phase).", blocks[start].SourcePath));
        }

        var alignment = ParagraphFrameBuilder.FrameHorizontalAlignment(group);
        // Every index from start to end must be a ParagraphModel. Otherwise the cast throws.
        IReadOnlyList<ParagraphModel> members = [.. Enumerable.Range(start, end - start + 1).Select(index => (ParagraphModel)blocks[index])];
        // Only centred and end-aligned frames shrink to their content width. Other alignments keep
        // the full band.
        var (frameX, frameWidth) = alignment is TextAlignment.Center or TextAlignment.End
            ? TextFrameMemberFlow.ShrinkWrap(members, alignment.Value, x, width, y, precedingSpaceAfter, defaultTabStop, options, this, ctx)
            : (x, width);
        // Members of an aligned frame are flowed start-aligned inside the frame box. A frame with
        // no alignment leaves members their own alignment.
        TextAlignment? memberAlignment = alignment is TextAlignment.Start or TextAlignment.Center or TextAlignment.End
            ? TextAlignment.Start
            : null;
        var placed = TextFrameMemberFlow.FlowMembers(members, frameX, frameWidth, y, precedingSpaceAfter, memberAlignment, defaultTabStop, options, this, ctx);
        frames.AddRange(placed.Frames);
        if (placed.Anchors is { Count: > 0 })
            ctx.FloatSink?.AddRange(placed.Anchors);
        extentBottom = Math.Max(extentBottom, placed.Bottom);
    }

    internal static double ContentRightEdge(ParagraphFrame frame) =>
        Math.Max(frame.Bounds.X, LineInkExtent.OfParagraph(frame).MaxRight);

    public double Measure(IReadOnlyList<DocumentBlock> blocks, double width, double defaultTabStop, LayoutOptions options, LayoutContext ctx) =>
        Flow(blocks, 0, width, 0, defaultTabStop, options, ctx).Height;
}
