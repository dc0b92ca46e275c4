using Lornetec.Docx.Layout.Model;

namespace Lornetec.Docx.Layout.Engine;

/// <summary>
/// The last step of pagination: turns each paginated page into a <see cref="PageFrame"/>. The
/// header and footer stories are laid out per page with their PAGE, NUMPAGES and SECTIONPAGES
/// fields set to that page's numbers, their anchored floats are resolved onto the page, and the
/// body's page fields and PAGEREF cross-references are substituted now that every page is known.
/// </summary>
internal static class PageAssembler
{
    public static IReadOnlyList<PageFrame> Assemble(
        IReadOnlyList<PendingPage> pages,
        IBlockFlow flow,
        LayoutOptions options,
        LayoutContext ctx,
        IReadOnlyDictionary<string, BookmarkPage> bookmarkPages,
        ref int floatOrder)
    {
        var frames = new List<PageFrame>(pages.Count);
        var pageRefs = new PageRefResolver(bookmarkPages, flow, options, ctx);
        for (int i = 0; i < pages.Count; i++)
        {
            var page = pages[i];
            var fields = new PageFieldContext(page.NumberedPageNumber, pages.Count, page.PageNumberFormat)
            {
                SectionPages = SectionPageCount(pages, i),
            };

            var floats = new List<FloatingObjectFrame>(page.BodyFloats);
            HeaderFrame? header = null;
            if (page.HeaderContent is { Count: > 0 } headerContent)
            {
                var anchors = new List<AnchorPlacement>();
                var headerCtx = ctx.CreateScratch();
                headerCtx.FloatSink = anchors;
                using (headerCtx.PushCellFloatPage(page.PageSetup))
                {
                    header = BuildHeaderArea(FieldSubstitution.SubstituteFields(headerContent, fields), page.PageSetup,
                        page.ContainerX, page.ContentWidth, flow, options, headerCtx, page.SectionSourcePath);
                }

                floatOrder = ResolveStoryFloats(anchors, page, floatOrder, floats, ctx);
            }

            FooterFrame? footer = null;
            if (page.FooterContent is { Count: > 0 } footerContent)
            {
                var anchors = new List<AnchorPlacement>();
                var footerCtx = ctx.CreateScratch();
                footerCtx.FloatSink = anchors;
                using (footerCtx.PushCellFloatPage(page.PageSetup))
                {
                    footer = BuildFooterArea(FieldSubstitution.SubstituteFields(footerContent, fields), page.PageSetup,
                        page.ContainerX, page.ContentWidth, flow, options, footerCtx);
                }

                floatOrder = ResolveStoryFloats(anchors, page, floatOrder, floats, ctx);
            }

            var body = new BodyPageFieldResolver(fields, flow, options, ctx).Resolve(page.Blocks);
            body = pageRefs.Resolve(body);
            frames.Add(new PageFrame(page.PageNumber, page.Bounds, body)
            {
                Header = header,
                Footer = footer,
                Footnotes = page.Footnotes,
                FloatingObjects = floats,
                FloatingTables = page.FloatingTables,
                ColumnSeparators = page.ColumnSeparators,
            });
        }

        return frames;
    }

    /// <summary>
    /// Lays the header story out from the header distance down, across the text column. Returns
    /// null when the story places nothing.
    /// </summary>
    public static HeaderFrame? BuildHeaderArea(
        IReadOnlyList<DocumentBlock> content,
        PageSetup page,
        double containerX,
        double contentWidth,
        IBlockFlow flow,
        LayoutOptions options,
        LayoutContext ctx,
        string? sourcePath)
    {
        if (content is not { Count: > 0 })
        {
            return null;
        }

        double top = page.HeaderDistance;
        var (blocks, height) = flow.Flow(content, containerX, contentWidth, top, ctx.Document.DefaultTabStop, options, ctx);
        return blocks.Count == 0 ? null : new HeaderFrame(new LayoutRect(containerX, top, contentWidth, height), blocks);
    }

    /// <summary>
    /// The height the footer story takes across the text column; 0 when it has no content.
    /// </summary>
    public static double MeasureFooterContentHeight(
        IReadOnlyList<DocumentBlock> content,
        PageSetup page,
        double containerX,
        double contentWidth,
        IBlockFlow flow,
        LayoutOptions options,
        LayoutContext ctx)
    {
        if (content is not { Count: > 0 })
        {
            return 0d;
        }

        return flow.Flow(content, containerX, contentWidth, 0d, ctx.Document.DefaultTabStop, options, ctx.CreateScratch()).Height;
    }

    /// <summary>
    /// Lays the footer story out so that it ends at the footer distance above the page bottom;
    /// a footer taller than that grows upward.
    /// </summary>
    private static FooterFrame? BuildFooterArea(
        IReadOnlyList<DocumentBlock> content,
        PageSetup page,
        double containerX,
        double contentWidth,
        IBlockFlow flow,
        LayoutOptions options,
        LayoutContext ctx)
    {
        double height = MeasureFooterContentHeight(content, page, containerX, contentWidth, flow, options, ctx);
        double top = page.Height - page.FooterDistance - height;
        var (blocks, laidHeight) = flow.Flow(content, containerX, contentWidth, top, ctx.Document.DefaultTabStop, options, ctx);
        return blocks.Count == 0 ? null : new FooterFrame(new LayoutRect(containerX, top, contentWidth, laidHeight), blocks);
    }

    /// <summary>Resolves the floats a header or footer story anchored, in document order.</summary>
    private static int ResolveStoryFloats(
        List<AnchorPlacement> anchors, PendingPage page, int floatOrder, List<FloatingObjectFrame> floats, LayoutContext ctx)
    {
        foreach (var anchor in anchors)
        {
            floats.Add(FloatResolver.Resolve(anchor.Object, floatOrder++, page.PageSetup, page.ContainerX, page.ContentWidth,
                anchor, ctx.Diagnostics, ctx.Compatibility));
        }

        return floatOrder;
    }

    /// <summary>The number of consecutive pages in the same section as page <paramref name="index"/>.</summary>
    private static int SectionPageCount(IReadOnlyList<PendingPage> pages, int index)
    {
        int start = index;
        while (start > 0 && !pages[start].IsFirstPageOfSection)
        {
            start--;
        }

        int end = index + 1;
        while (end < pages.Count && !pages[end].IsFirstPageOfSection)
        {
            end++;
        }

        return end - start;
    }
}
