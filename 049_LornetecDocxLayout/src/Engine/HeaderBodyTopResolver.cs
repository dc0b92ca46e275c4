/*
 * Picks the header or footer story for a page and works out where the body starts below the
 * header. The header is laid out in a scratch context so that its floating anchors can be
 * collected. The body top is then pushed down by the lowest content in the header and by any
 * floats that overlap the header's flow. Floats with a usable side band become body wrap zones
 * instead.
 */
using Lornetec.Docx.Layout.Model;

namespace Lornetec.Docx.Layout.Engine;

internal static class HeaderBodyTopResolver
{
    internal static bool HasAnyContent(HeaderFooterSet set) =>
        (set.Default is { Count: > 0 }) ||
        (set.First is { Count: > 0 }) ||
        (set.Even is { Count: > 0 });

    /// <summary>
    /// A title first page returns the First slot even when it is null. Otherwise, with even/odd
    /// headers on, an even page uses Even and falls back to Default when Even is null. For example,
    /// page 4 with no Even story gets Default.
    /// </summary>
    internal static IReadOnlyList<DocumentBlock>? SelectSlot(
        HeaderFooterSet set, bool isFirstPageOfSection, bool hasTitlePage,
        bool evenAndOddHeaders, int numberedPage)
    {
        if (isFirstPageOfSection && hasTitlePage) return set.First;
        var isEven = numberedPage % 2 == 0;
        return evenAndOddHeaders && isEven ? set.Even ?? set.Default : set.Default;
    }

    /// <summary>
    /// A negative MarginTop marks a fixed (anchored) top. In that case header text does not move
    /// the body, but overlapping floats still can. For example, MarginTop -72 with header text
    /// ending at 90 keeps 72.
    /// </summary>
    internal static double ResolveBodyTop(
        IReadOnlyList<DocumentBlock> headerContent,
        PageSetup page, double containerX, double contentWidth,
        IBlockFlow flow, LayoutOptions options, LayoutContext ctx,
        string? sourcePath, WrapZoneSet bodyZones, List<FloatingObjectFrame>? resolvedFloats = null)
    {
        var anchored = page.MarginTop < 0;
        var fallback = Math.Abs(page.MarginTop);
        if (headerContent is null || headerContent.Count == 0) return fallback;

        var anchors = new List<AnchorPlacement>();
        var headerCtx = ctx.CreateScratch();
        headerCtx.FloatSink = anchors;
        HeaderFrame? headerArea;
        using (headerCtx.PushCellFloatPage(page))
            headerArea = PageAssembler.BuildHeaderArea(
                headerContent, page, containerX, contentWidth, flow,
                options, headerCtx, sourcePath);

        var autoTop = fallback;
        var artifactMaxY = fallback;
        // Header flow content pushes the body down only when the top margin is not anchored.
        if (headerArea is not null && LastContentBottom(headerArea, headerCtx) is { } artifact)
        {
            artifactMaxY = Math.Max(artifactMaxY, artifact);
            if (!anchored) autoTop = artifactMaxY;
        }

        // Floats that start below the lowest header content do not overlap the flow and are
        // skipped.
        var flowBottom = artifactMaxY;
        foreach (var anchor in anchors)
        {
            if (!ContributesToHeaderBottom(anchor.Object, ctx.Compatibility))
                continue;
            var frame = FloatResolver.Resolve(
                anchor.Object, documentOrder: 0, page, containerX, contentWidth, anchor,
                headerCtx.Diagnostics);
            resolvedFloats?.Add(frame);
            var sideZone = FloatResolver.SideZone(anchor.Object, frame);
            // A float with a usable side band lets body text wrap beside it. It adds a wrap zone
            // instead of lowering the body top.
            if (sideZone is { } sz &&
                FloatResolver.HasUsableSideBand(
                    anchor.Object, frame, containerX, contentWidth,
                    ctx.Compatibility, sideZone))
            {
                bodyZones.Add(sz);
                continue;
            }

            if (frame.WrapBounds.Y > flowBottom) continue;

            // For example, a float wrap box at Y 60 with height 40 raises the body top to at least
            // 100.
            autoTop = Math.Max(autoTop, frame.WrapBounds.Y + frame.WrapBounds.Height);
        }

        return autoTop;
    }

    /// <summary>
    /// Returns the bottom of the lowest header line or table, plus the spacing-after and
    /// bottom-border reserve of the paragraph that owns that line, or null if there is none. The
    /// expansion value shifts later blocks by height differences already seen.
    /// </summary>
    private static double? LastContentBottom(HeaderFrame header, LayoutContext ctx)
    {
        double? maxBottom = null;
        var expansion = 0.0;
        var spacingAfter = 0.0;
        var borderReserve = 0.0;

        foreach (var block in header.Content)
        {
            // Tables anchored to the page or margin are not counted, and their height is taken off
            // the positions of the blocks that follow.
            if (block is TableFrame
                {
                    Table.Properties.Position.Vertical.Anchor:
                        TableAnchor.Page or TableAnchor.Margin
                })
            {
                expansion -= block.Bounds.Height;
                continue;
            }

            if (block is TableFrame table)
            {
                var tableBottom = table.Bounds.Y + table.Bounds.Height + expansion;
                if (maxBottom is null || tableBottom > maxBottom)
                {
                    maxBottom = tableBottom;
                    spacingAfter = 0.0;
                    borderReserve = 0.0;
                }
                continue;
            }

            // Text-frame paragraphs are skipped.
            if (block is ParagraphFrame { Paragraph: { Properties.TextFrame: not null } })
                continue;

            var paragraph = block as ParagraphFrame;
            var emptyLineHeight = paragraph is null
                ? null
                : (double?)ParagraphFrameBuilder.EmptyLineHeight(paragraph.Paragraph, ctx);
            var paragraphSpacingAfter = paragraph is null
                ? 0.0 : ParagraphSpacingMetrics.EffectiveSpacingAfter(
                    paragraph.Paragraph.Properties, ctx.Compatibility.HtmlParagraphAutoSpacing);
            var paragraphBorderReserve = paragraph is null
                ? 0.0 : ParagraphSpacingMetrics.BottomBorderReserve(paragraph.Paragraph.Properties);

            foreach (var line in block.Lines)
            {
                // Whitespace-only spacer lines count at the paragraph's empty-line height. For
                // example, a 12-point spacer with a 14-point empty height adds 2 to expansion for
                // this and later lines.
                var visibleHeight = line is { IsWhitespaceOnlySpacer: true, } spacer
                    && emptyLineHeight is { } emptyHeight
                        ? emptyHeight
                        : line.Bounds.Height;
                expansion += visibleHeight - line.Bounds.Height;
                var bottom = line.Bounds.Y + line.Bounds.Height + expansion;
                if (maxBottom is null || bottom > maxBottom)
                {
                    maxBottom = bottom;
                    spacingAfter = paragraphSpacingAfter;
                    borderReserve = paragraphBorderReserve;
                }
            }
        }

        if (maxBottom is not { } resolvedBottom) return null;
        return resolvedBottom + spacingAfter + borderReserve;
    }

    /// <summary>
    /// Square, tight and through wraps always count. Top-and-bottom wraps count only when the
    /// compatibility flag allows it, and all other wraps never count.
    /// </summary>
    private static bool ContributesToHeaderBottom(
        AnchoredObject anchor, LayoutCompatibility compatibility)
    {
        return anchor.Wrap switch
        {
            FloatingWrap.Square or FloatingWrap.Tight or FloatingWrap.Through => true,
            FloatingWrap.TopAndBottom => compatibility.HeaderStoryTopAndBottomWrap,
            _ => false,
        };
    }
}
