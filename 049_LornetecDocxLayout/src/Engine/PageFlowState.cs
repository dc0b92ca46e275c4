/*
 * Collects the body content of one layout run into pending pages and then hands them to
 * PageAssembler. The constructor takes its starting geometry from the first section. Each section
 * then calls BeginSection, which picks how the section boundary is applied, and
 * PlaceSectionBlocks, which sends keep-with-next groups, text-frame runs and single blocks through
 * PlaceBlock and PlaceBlockFragments. A fragment that does not fit moves the flow to the next
 * column, or FlushColumnPage turns the open page into a PendingPage and resets the per-page lists,
 * exclusions and footnote reserver. The ColumnBalancePass is built over this same state and may
 * abort, re-arm or cap the flow. Capture and Restore undo trial placements made on the open page
 * only.
 */
using Lornetec.Docx.Layout.Model;

namespace Lornetec.Docx.Layout.Engine;

/// <summary>
/// The mutable page-flow state one feed runs against: the placed frames of the
/// open page, section geometry, the column region, float exclusions, the
/// footnote reserver, page numbering and the pending pages, with
/// checkpoint/restore for rewinding a trial placement.
/// </summary>
internal sealed class PageFlowState
{
    /// <summary>
    /// How a section boundary is applied. MarginContinuation and ColumnMigration keep the shared
    /// page. InSectionGeometry covers the first section and every other case: BeginSection then
    /// either starts a new page or, when nothing has been placed yet, applies the geometry in
    /// place.
    /// </summary>
    private enum SectionMigration
    {
        InSectionGeometry,
        MarginContinuation,
        ColumnMigration
    }

    // Immutable per Layout() call.
    private readonly DocumentModel _document;
    private readonly LayoutOptions _options;
    private readonly IBlockFlow _blockFlow;
    private readonly LayoutContext _ctx;

    /// <summary>The body story's final block; its paragraph frame is flagged as
    /// the final block in the story. <c>null</c> for a flow without one.</summary>
    private readonly DocumentBlock? _finalBodyBlock;

    // Page accumulation.
    private readonly List<PendingPage> _pages = new();
    /// <summary>
    /// Records a displayed page number and number format per entry; BlockBookmarkRecorder fills it
    /// when a block first produces a frame, and FinishAndAssemble passes it to PageAssembler.
    /// </summary>
    private readonly Dictionary<string, BookmarkPage> _bookmarkPages = new();
    /// <summary>
    /// Frames placed on the open page. A flush or a discard replaces it with a new list instead of
    /// clearing it. Checkpoints store only its length and Restore cuts it back to that length.
    /// </summary>
    private List<BlockFrame> _blocks = new();
    private List<FloatingObjectFrame> _floats = new();
    private List<FloatingTableFrame> _floatingTables = new();
    /// <summary>
    /// Running order counter for the whole run, not per page. Each floating table frame and each
    /// resolved anchor uses one value, and FinishAndAssemble passes it by ref so assembly continues
    /// the same count.
    /// </summary>
    private int _floatOrder;

    // Section state.
    private readonly PageNumberSequence _numbering = new();
    /// <summary>
    /// Geometry of the open physical page: header and footer slots, footnote width and page bounds
    /// come from it. It falls behind _flowGeom after a continuous or next-column break and catches
    /// up at the next FlushColumnPage.
    /// </summary>
    private SectionGeometry _geom;
    /// <summary>
    /// Geometry that new content flows with (columns, separators, container). At a shared-page seam
    /// it changes at once, while _geom keeps the outgoing page's values.
    /// </summary>
    private SectionGeometry _flowGeom;
    private readonly PageFloatExclusions _exclusions = new();
    private FootnoteReserver _footnoteReserver;
    /// <summary>
    /// Bottom of the body area for the open page, set from the footer slot whenever a page opens.
    /// ColumnBottom subtracts the footnote area from it.
    /// </summary>
    private double _bodyBottom;
    /// <summary>
    /// True while nothing with height has been charged at the top of the current page or column. It
    /// selects the page-top spacing rule in SpacingBeforeAtPageTop and is cleared once a frame with
    /// positive height, a float or a floating table is placed.
    /// </summary>
    private bool _pageTopUncharged;
    /// <summary>
    /// Set for every section after the first and cleared when the section's first block finishes
    /// PlaceBlockFragments; while set, page-top spacing before is charged.
    /// </summary>
    private bool _sectionFirstBlockPending;
    /// <summary>
    /// Number of blocks on the page at a shared-page section seam, or null. At flush, if more
    /// blocks were placed after the seam, the new section's numbering restart is consumed on that
    /// shared page.
    /// </summary>
    private int? _continuousSeamBlockCount;
    private readonly ColumnRegion _columnRegion = new();
    private readonly List<ColumnSeparator> _columnSeparators = new();
    /// <summary>
    /// Built with this instance, so it can abort a reflow, re-arm after flushes and impose a cap
    /// that ColumnBottom applies to every column except the last.
    /// </summary>
    private readonly ColumnBalancePass _columnPass;

    /// <param name="finalBodyBlock">The body story's final block, or <c>null</c>
    /// for a flow without one.</param>
    public PageFlowState(
        DocumentModel document,
        LayoutOptions options,
        IBlockFlow flow,
        LayoutContext ctx,
        DocumentBlock? finalBodyBlock = null)
    {
        _document = document;
        _options = options;
        _blockFlow = flow;
        _ctx = ctx;
        _finalBodyBlock = finalBodyBlock;
        // Indexing the first section means the document must have at least one section, or
        // construction throws.
        var first = document.Sections[0];
        // Page and flow geometry start out equal; they only diverge at a shared-page seam.
        _geom = _flowGeom = SectionGeometry.For(first);
        // Initial reserver for the first section. StartSectionOnNewPage replaces it when
        // BeginSection runs for section 0.
        _footnoteReserver = new FootnoteReserver(
            document, _geom.ContentWidth, flow, options, ctx,
            _geom.Section.PageSetup.DocGrid, _geom.Section.PageSetup.FootnoteColumnCount);
        // The balance pass receives this state and the shared column region, so its trial reflows
        // change the same lists that Capture and Restore track.
        _columnPass = new ColumnBalancePass(this, _columnRegion, ctx);
    }

    /// <summary>
    /// Switches section geometry at a section boundary: a continuous or
    /// next-column break with the same page size stays on the shared page,
    /// otherwise the open page is flushed (or discarded when it holds only
    /// ink-free residue) and the section starts on a new page.
    /// </summary>
    public void BeginSection(SectionModel section, int sectionIndex)
    {
        // Section 0 and any page-size change always classify as InSectionGeometry. The branches
        // below then decide between a new page and an in-place geometry change.
        var migration = ClassifyGeometry(section, sectionIndex);
        if (migration == SectionMigration.MarginContinuation)
        {
            // Continuous break with the same page size: balance the outgoing columns and continue
            // below them on the shared page.
            BeginMarginContinuation(section);
        }
        else if (migration == SectionMigration.ColumnMigration)
        {
            // Next-column break with a column still free: the new section resumes in that column
            // of the same page.
            BeginColumnMigration(section);
        }
        else if (sectionIndex > 0)
        {
            // Placed blocks, floating tables or pending footnotes force a new page. Otherwise the
            // geometry can change in place.
            if (HasPlacedContent())
            {
                // A page holding only zero-height, ink-free paragraphs and section marks is
                // dropped: no PendingPage is added and the incoming section starts a fresh page in
                // its place.
                if (CurrentBodyColumnInkFree())
                {
                    _ctx.Diagnostics.Add(new Diagnostic(
                        "ink-free-break-page-suppressed", DiagnosticSeverity.Info,
                        "A page holding only an explicit page break's ink-free residue (the suppressed break remnant plus empty section marks) was not materialised at a section boundary; the incoming section starts on that physical page, matching Word. See spec/features/section-breaks.md.",
                        section.SourcePath));
                    // The floats, floating-table and footnote checks in CurrentBodyColumnInkFree
                    // already showed those are empty, so only the block list needs replacing.
                    _blocks = new List<BlockFrame>();
                    StartSectionOnNewPage(section);
                }
                else
                {
                    // flushingOntoNextSection makes FlushColumnPage return before it opens another
                    // page of the outgoing section, because StartSectionOnNewPage opens the next
                    // page with the new geometry.
                    FlushColumnPage(flushingOntoNextSection: true);
                    // The parity blank goes between the flushed last page of the outgoing section
                    // and the first page of the new one, using the outgoing geometry still held in
                    // _geom.
                    if (_numbering.NeedsParityBlank(section, _document.EvenAndOddHeaders))
                        AppendParityBlankPage();
                    StartSectionOnNewPage(section);
                }
            }
            else
            {
                // Nothing has been placed on this page yet, so the new flow geometry takes effect
                // from the cursor without flushing an empty page.
                ApplyInSectionGeometryChange(section);
            }
        }
        else
        {
            // Only the first section reaches here. It sets up the first page's geometry, reserver,
            // numbering and body bounds.
            StartSectionOnNewPage(section);
        }
        // Example: a continuous break into section 2 leaves _sectionFirstBlockPending true but
        // _pageTopUncharged false, so SpacingBeforeAtPageTop returns None. A section that starts a
        // new page sets both, and its first block's spacing before is charged.
        _sectionFirstBlockPending = sectionIndex > 0;
        _pageTopUncharged = sectionIndex > 0 && migration != SectionMigration.MarginContinuation;
    }

    /// <summary>
    /// Classifies a section transition: with an unchanged page size a continuous
    /// break continues on the shared page and a next-column break moves into the
    /// next column when one is left; anything else starts a new page.
    /// </summary>
    private SectionMigration ClassifyGeometry(SectionModel section, int sectionIndex)
    {
        // Exact comparison of width and height. Switching a page from portrait to landscape swaps
        // the two, so it fails and the section starts a new page.
        var slotEqual = section.PageSetup.Width == _geom.Page.Width
            && section.PageSetup.Height == _geom.Page.Height;
        // Section 0 has no page to share, and a different page size cannot share one.
        if (sectionIndex == 0 || !slotEqual)
            return SectionMigration.InSectionGeometry;

        // A next-column break in the last column, or with a single column, falls to
        // InSectionGeometry. BeginSection then starts a new page if anything is placed.
        return section.Start switch
        {
            SectionBreakType.Continuous =>
                SectionMigration.MarginContinuation,
            SectionBreakType.NextColumn
                when _columnRegion.ColumnCount > 1 && !_columnRegion.IsLastColumn =>
                SectionMigration.ColumnMigration,
            _ => SectionMigration.InSectionGeometry
        };
    }

    /// <summary>
    /// Places one section's blocks. Runs of keep-with-next paragraphs are laid
    /// out as a group: when the group does not fit the rest of the open column it
    /// either retreats its break (compatibility option) or moves to the next
    /// column/page before its blocks are placed one by one.
    /// </summary>
    public void PlaceSectionBlocks(IReadOnlyList<DocumentBlock> sectionBlocks, int suppressLeadingGroupAdvance = 0)
    {
        // Each pass takes one group starting at groupStart. An aborted balance reflow stops
        // placement of the rest of the section.
        int groupStart = 0;
        while (groupStart < sectionBlocks.Count && !_columnPass.Aborted)
        {
            int groupEnd = groupStart;
            // A group spans consecutive keep-with-next paragraphs plus the first block that does
            // not continue the chain. Example: [P(keep), P(keep), Table, P] from 0 gives groupEnd
            // 2. The last block of the section never pulls in a successor. With keep rules off
            // every block is its own group.
            while (_options.ApplyKeepRules
                && groupEnd < sectionBlocks.Count - 1
                && sectionBlocks[groupEnd] is ParagraphModel { Properties.KeepWithNext: true })
                groupEnd++;

            (int Block, int TailLines, int PageCount, int ColumnIndex)? retreat = null;
            // In a single-column layout any frame on the page counts as content. Moving a group
            // off an empty column would gain nothing, so measurement is skipped then.
            bool columnHasContent = _columnRegion.ColumnHasContent(_blocks.Count)
                || _columnRegion.ColumnCount == 1 && _blocks.Count > 0;
            // Only multi-block groups are measured. Groups starting before
            // suppressLeadingGroupAdvance never move ahead of their placement.
            if (groupEnd > groupStart && groupStart >= suppressLeadingGroupAdvance && columnHasContent)
            {
                var column = _columnRegion.Current;
                // A scratch context keeps measurement from touching the live context; only the
                // active grid is carried over.
                var groupCtx = _ctx.CreateScratch();
                groupCtx.ActiveGrid = _ctx.ActiveGrid;
                bool columnHasInk = OpenColumnHasInk();
                double floor = _exclusions.FloorFor(column);
                // Mirrors PlaceBlockFragments: a block that will be dropped to the float floor
                // loses its pending space after, so the group is measured without it.
                double advanceBefore = _columnRegion.Cursor < floor
                    && !FloatingTablePlacer.EmptyParagraphEscapesFloatFloor(sectionBlocks[groupStart], column.X, column.Width, _columnRegion.Cursor, _floatingTables)
                    ? 0d
                    : _columnRegion.PendingSpaceAfter;
                var fit = KeepGroupMeasurer.MeasureGroup(
                    sectionBlocks, groupStart, groupEnd, column.X, column.Width,
                    advanceBefore, columnHasInk, _document.DefaultTabStop, _options, _blockFlow, groupCtx);
                // Space is measured from the lower of cursor and floor. Example: column bottom
                // 700, cursor 500, floor 560 gives 140.
                double avail = ColumnBottom() - Math.Max(_columnRegion.Cursor, floor);
                if (!fit.Fits(avail))
                {
                    // A retreat records the absolute block index, its tail line count and the page
                    // and column it was decided on, so it applies only if placement is still
                    // there.
                    if (_ctx.Compatibility.KeepNextBreakRetreat && fit.RetreatTarget(avail) is { } target)
                    {
                        retreat = (groupStart + target.Item1, target.Item2, _pages.Count, _columnRegion.Index);
                    }
                    else
                    {
                        // A flush during group advance ends the page the balance pass was armed
                        // for, so it is re-armed with the group size when pages were added.
                        bool wasArmed = _columnPass.IsArmed;
                        int pagesBefore = _pages.Count;
                        AdvanceColumnOrPage();
                        if (wasArmed && _pages.Count > pagesBefore)
                            _columnPass.RearmAfterFlush(null, null, false, groupEnd - groupStart + 1);
                    }
                }
            }

            (int PageCount, int ColumnIndex)? rowChainSeam =
                groupEnd <= groupStart || OpenColumnHasInk() || !_ctx.Compatibility.KeepGroupDissolvesRowChain
                    ? null
                    : (_pages.Count, _columnRegion.Index);

            // rowChainSeam is set only for a multi-block group that begins on an ink-free column
            // under the compatibility flag. A table ending the group is then told it heads the
            // column if it is still on that page and column.
            for (int gi = groupStart; gi <= groupEnd && !_columnPass.Aborted; gi++)
            {
                // Paragraphs in one text frame are placed together. groupEnd is widened so the
                // outer loop resumes after the run, and gi is set to runEnd before the loop
                // increments.
                if (sectionBlocks[gi] is ParagraphModel { Properties.TextFrame: not null })
                {
                    int runEnd = TextFrameRun.End(sectionBlocks, gi);
                    PlaceTextFrameRun(sectionBlocks, gi, runEnd);
                    groupEnd = Math.Max(groupEnd, runEnd);
                    gi = runEnd;
                    continue;
                }
                // The following block lets a floating table tell whether the next table is
                // vertically displaced.
                var next = gi + 1 < sectionBlocks.Count ? sectionBlocks[gi + 1] : null;
                // The retreat's tail lines reach only the target block, and only if no page flush
                // or column move has happened since it was decided.
                int tailLines = retreat is { } pending
                    && pending.Block == gi
                    && pending.PageCount == _pages.Count
                    && pending.ColumnIndex == _columnRegion.Index
                    ? pending.TailLines
                    : 0;
                bool headsColumn = gi == groupEnd
                    && sectionBlocks[gi] is TableModel
                    && rowChainSeam is { } seam
                    && seam.PageCount == _pages.Count
                    && seam.ColumnIndex == _columnRegion.Index;
                // groupMembersFromHere counts the remaining members including this one; for a
                // group 3..5 at index 4 it is 2.
                PlaceBlock(sectionBlocks[gi], next, tailLines, groupEnd - gi + 1, headsColumn);
            }
            // groupEnd may have grown through a text-frame run, so the next group starts after
            // everything already placed.
            groupStart = groupEnd + 1;
        }
    }

    /// <summary>
    /// Flushes the last page and assembles the result; an empty document still
    /// yields one page.
    /// </summary>
    public LayoutResult FinishAndAssemble()
    {
        // A page with only header or footer content is still emitted. A fully empty final page is
        // not flushed here.
        if (HasPlacedContentOrSlots())
            FlushColumnPage(finishing: true);
        // When nothing produced a page, one page is built from the first section's geometry with
        // no header or footer slots and the current, empty block list, so the result always has a
        // page.
        if (_pages.Count == 0)
        {
            var geom = SectionGeometry.For(_document.Sections[0]);
            _pages.Add(new PendingPage(_numbering.NextPhysicalNumber, geom.PageBounds,
                _blocks, geom.Page, geom.ContentWidth, geom.ContainerX, null, null,
                geom.Section.SourcePath, null, Array.Empty<FloatingObjectFrame>(),
                Array.Empty<FloatingTableFrame>(), Array.Empty<ColumnSeparator>(), true)
            {
                PageNumberFormat = geom.Page.PageNumbering.Format
            });
        }

        // Assembly receives the float order counter by ref so header, footer and other floats
        // continue the same sequence.
        var pages = PageAssembler.Assemble(_pages, _blockFlow, _options, _ctx, _bookmarkPages, ref _floatOrder);
        return new LayoutResult(_document, pages) { Diagnostics = _ctx.Diagnostics };
    }

    /// <summary>
    /// Top of the body area below the current header slot; clears the page's
    /// wrap zones first.
    /// </summary>
    private double ResolveBodyTop()
    {
        // The zones list is handed to the header resolver for the new page, so the previous page's
        // wrap zones are dropped first.
        _ctx.NoteBodyTopResolve();
        _exclusions.ClearZones();
        return HeaderBodyTopResolver.ResolveBodyTop(
            _numbering.SelectSlot(_geom.Section.Headers, _geom.Section.HasTitlePage, _document.EvenAndOddHeaders),
            _geom.Page, _geom.ContainerX, _geom.ContentWidth, _blockFlow, _options, _ctx,
            _geom.Section.SourcePath, _exclusions.Zones, null);
    }

    /// <summary>Bottom of the open column: the body bottom less the footnote
    /// area, capped by the balancing cap except in the last column.</summary>
    private double ColumnBottom()
    {
        // Example: body bottom 720 with a 60-point footnote area gives 660. An active cap of 400
        // outside the last column gives 400.
        double bottom = _bodyBottom - _footnoteReserver.AreaHeight;
        return _columnPass.Cap is { } cap && !_columnRegion.IsLastColumn
            ? Math.Min(bottom, cap)
            : bottom;
    }

    /// <summary>Bottom of the body area above the current footer slot.</summary>
    private double ResolveBodyBottom()
    {
        var page = _geom.Page;
        // A negative bottom margin fixes the body bottom at Height + MarginBottom and ignores the
        // footer. Example: 792 and -72 give 720.
        if (page.MarginBottom < 0d)
            return page.Height + page.MarginBottom;
        double marginBottom = page.Height - page.MarginBottom;
        var footer = _numbering.SelectSlot(_geom.Section.Footers, _geom.Section.HasTitlePage, _document.EvenAndOddHeaders);
        // With no footer slot, or an empty one, the bottom margin alone decides.
        if (footer is null || footer.Count <= 0)
            return marginBottom;
        double footerHeight = PageAssembler.MeasureFooterContentHeight(
            footer, page, _geom.ContainerX, _geom.ContentWidth, _blockFlow, _options, _ctx);
        if (footerHeight <= 0d)
            return marginBottom;
        // The footer raises the body bottom only if it reaches above the margin. Example: height
        // 792, margin 72 gives 720. Footer distance 36 with a 40-point footer gives 716, so the
        // result is 716.
        return Math.Min(marginBottom, page.Height - page.FooterDistance - footerHeight);
    }

    /// <summary>
    /// Unlike HasPlacedContent, this also counts header or footer content in the page geometry's
    /// section, so FinishAndAssemble still emits such a page.
    /// </summary>
    private bool HasPlacedContentOrSlots() =>
        _blocks.Count > 0 || _floatingTables.Count > 0 || !_footnoteReserver.IsEmpty
        || HeaderBodyTopResolver.HasAnyContent(_geom.Section.Headers)
        || HeaderBodyTopResolver.HasAnyContent(_geom.Section.Footers);

    private bool HasPlacedContent() =>
        _blocks.Count > 0 || _floatingTables.Count > 0 || !_footnoteReserver.IsEmpty;

    /// <summary>Whether the open column already holds ink (a floating table or a
    /// frame other than an ink-free empty paragraph).</summary>
    private bool OpenColumnHasInk() =>
        _floatingTables.Count > 0
        || HasInkFrom(_columnRegion.Index == 0 ? 0 : _columnRegion.ColumnBlockStart);

    /// <summary>
    /// Scans from the newest frame back to start and returns at the first one that carries ink.
    /// </summary>
    private bool HasInkFrom(int start)
    {
        for (int i = _blocks.Count - 1; i >= start; i--)
        {
            if (!IsInkFreeEmptyParagraph(_blocks[i]))
                return true;
        }
        return false;
    }

    /// <summary>
    /// A paragraph counts as ink-free only when it has zero height and its model renders no ink;
    /// any other frame type counts as ink.
    /// </summary>
    private static bool IsInkFreeEmptyParagraph(BlockFrame frame) =>
        frame is ParagraphFrame paragraph
        && paragraph.Bounds.Height <= 0d
        && ParagraphModelPredicates.RendersNoInk(paragraph.Paragraph);

    /// <summary>
    /// Whether the open page holds only ink-free residue: no floats, floating
    /// tables or footnotes, at least one zero-height frame, and every frame an
    /// ink-free empty paragraph or a section mark.
    /// </summary>
    private bool CurrentBodyColumnInkFree() =>
        _floats.Count == 0
        && _floatingTables.Count == 0
        && _footnoteReserver.IsEmpty
        && _blocks.Any(frame => frame.Bounds.Height <= 0d)
        && _blocks.All(frame => IsInkFreeEmptyParagraph(frame)
            || frame is ParagraphFrame { Paragraph.IsSectionMark: true });

    /// <summary>
    /// Separators are closed against the outgoing flow geometry. Callers therefore run this before
    /// _flowGeom is replaced or the page is emitted.
    /// </summary>
    private void CloseColumnSeparators() =>
        _columnSeparators.AddRange(_columnRegion.CloseSeparators(_flowGeom.Section.PageSetup.Columns.Separator));

    /// <summary>Vertical offset for a centred or bottom-aligned page; zero for an
    /// overflowing page.</summary>
    private double VerticalAlignmentOffset(IReadOnlyList<BlockFrame> blocks, bool overflow)
    {
        // Alignment applies only to Center or Bottom, never to an overflow flush or an empty page.
        var alignment = _geom.Section.PageSetup.VerticalAlignment;
        if (overflow
            || alignment is not (PageVerticalAlignment.Center or PageVerticalAlignment.Bottom)
            || blocks.Count == 0)
            return 0d;
        // Content bottom is the lowest frame edge on the page, compared with ColumnBottom to get
        // the offset.
        double contentBottom = blocks.Max(frame => frame.Bounds.Y + frame.Bounds.Height);
        return PageVerticalAligner.ComputeOffset(alignment, ColumnBottom(), contentBottom);
    }

    /// <summary>
    /// Emits the open page as a pending page and, unless the flow is moving to
    /// the next section or finishing, opens the next page of the section.
    /// </summary>
    private void FlushColumnPage(bool overflow = false, bool flushingOntoNextSection = false, bool finishing = false)
    {
        // A flush during a balance reflow means the trial overflowed. The pass is aborted and no
        // page is emitted, leaving state for the balance pass to undo.
        if (_columnPass.IsReflowing)
        {
            _columnPass.Abort();
            return;
        }
        // Read before TakePublishedPageNumber and BeginNextPage change the numbering state.
        bool firstOfSection = _numbering.IsFirstPageOfSection;
        // Slots come from the page geometry, so a page shared across a continuous break keeps the
        // outgoing section's header and footer.
        var headers = _numbering.SelectSlot(_geom.Section.Headers, _geom.Section.HasTitlePage, _document.EvenAndOddHeaders);
        var footers = _numbering.SelectSlot(_geom.Section.Footers, _geom.Section.HasTitlePage, _document.EvenAndOddHeaders);
        FootnoteAreaFrame? footnotes = null;
        if (!_footnoteReserver.IsEmpty)
        {
            // The footnote area is laid out under the page section's document grid, which is
            // pushed for this build only.
            using (_ctx.PushGrid(_geom.Section.PageSetup.DocGrid))
            {
                footnotes = PageFootnoteArea.Build(_footnoteReserver, _document, _bodyBottom,
                    _geom.ContainerX, _geom.ContentWidth, _blockFlow, _options, _ctx);
            }
        }
        CloseColumnSeparators();
        // Blocks, floats, floating tables and separators all move by the same offset so their
        // relative positions hold.
        double offset = VerticalAlignmentOffset(_blocks, overflow);
        var blocks = PageVerticalAligner.TranslateY(_blocks, offset);
        var floats = PageVerticalAligner.TranslateY(_floats, offset);
        var floatingTables = PageVerticalAligner.TranslateY(_floatingTables, offset);
        var separators = PageVerticalAligner.TranslateY(_columnSeparators.ToArray(), offset);
        var numbering = _geom.Section.PageSetup.PageNumbering;
        int pageNumber = _numbering.TakePublishedPageNumber();
        // Example: seam at 5 blocks and 8 on the page means content followed the seam, so the
        // restart is consumed here. With exactly 5 it is not, and the seam marker is cleared
        // either way.
        if (_continuousSeamBlockCount is { } seamBlockCount)
        {
            if (_blocks.Count > seamBlockCount)
                _numbering.ConsumeRestartOnSharedPage(_flowGeom.Section.PageSetup.PageNumbering);
            _continuousSeamBlockCount = null;
        }
        _pages.Add(new PendingPage(pageNumber, _geom.PageBounds, blocks, _geom.Page, _geom.ContentWidth,
            _geom.ContainerX, headers, footers, _geom.Section.SourcePath, footnotes, floats, floatingTables,
            separators, firstOfSection)
        {
            NumberedPageNumber = _numbering.DisplayedNumber,
            PageNumberFormat = numbering.Format
        });
        // New list instances give the next page an empty start without changing the lists just
        // handed to the pending page.
        _blocks = new List<BlockFrame>();
        _floats = new List<FloatingObjectFrame>();
        _floatingTables = new List<FloatingTableFrame>();
        // Floors and bands are per page. Wrap zones are cleared later by ResolveBodyTop when the
        // next page opens.
        _exclusions.ClearFloorsAndBands();
        _columnSeparators.Clear();
        _columnPass.Disarm();
        _pageTopUncharged = true;
        // The caller opens the next page itself, with the new section's geometry or none at all.
        if (flushingOntoNextSection || finishing)
            return;

        // A geometry change deferred at a shared-page seam takes effect on the new page.
        _geom = _flowGeom;
        // Each page gets a new reserver. Restore relies on this reference changing to detect that
        // a flush happened.
        _footnoteReserver = new FootnoteReserver(
            _document, _geom.ContentWidth, _blockFlow, _options, _ctx,
            _geom.Section.PageSetup.DocGrid, _geom.Section.PageSetup.FootnoteColumnCount);
        // Numbering advances before the body bounds are resolved, because header and footer slots
        // are selected through the numbering state.
        _numbering.BeginNextPage(_geom.Section.PageSetup.PageNumbering);
        _columnRegion.RebuildBands(_flowGeom);
        double top = ResolveBodyTop();
        _bodyBottom = ResolveBodyBottom();
        _columnRegion.RestartAt(top, _blocks.Count);
    }

    /// <summary>Appends a blank page (without page borders) that restores
    /// odd/even parity before the next section.</summary>
    private void AppendParityBlankPage()
    {
        // The blank takes its own physical and displayed numbers, so the following section's
        // numbering stays in step.
        var (blankNumber, displayedNumber) = _numbering.TakeParityBlankNumbers();
        // A copy of the page setup with page borders removed; headers, footers and content are
        // also left out below.
        var page = _geom.Page with { PageBorders = null };
        _pages.Add(new PendingPage(blankNumber, _geom.PageBounds, Array.Empty<BlockFrame>(), page,
            _geom.ContentWidth, _geom.ContainerX, null, null, _geom.Section.SourcePath, null,
            Array.Empty<FloatingObjectFrame>(), Array.Empty<FloatingTableFrame>(),
            Array.Empty<ColumnSeparator>(), false)
        {
            NumberedPageNumber = displayedNumber,
            PageNumberFormat = _geom.Section.PageSetup.PageNumbering.Format
        });
    }

    private void AdvanceColumnOrPage()
    {
        // A column move keeps the page, and its top is uncharged again.
        if (_columnRegion.TryAdvanceColumn(_blocks.Count))
        {
            _pageTopUncharged = true;
            return;
        }
        // Overflow disables vertical alignment on the flushed page.
        FlushColumnPage(overflow: true);
    }

    /// <summary>
    /// hasContent is true when any block or floating table is on the page; the empty-paragraph line
    /// height uses the document's default run.
    /// </summary>
    private FloatingTablePlacer.PageFlowSnapshot FloatingTableSnapshot(bool nextIsDisplaced) =>
        new(_columnRegion.Current.X, _columnRegion.Current.Width, _columnRegion.Cursor,
            _exclusions.FloorFor(_columnRegion.Current), ColumnBottom(), _columnRegion.Top,
            _blocks.Count > 0 || _floatingTables.Count > 0, _geom.Page, EmptyParagraphLineHeight(),
            nextIsDisplaced);

    private double EmptyParagraphLineHeight() =>
        ParagraphFrameBuilder.EmptyLineHeight(
            new ParagraphModel(ParagraphProperties.Default, Array.Empty<Inline>())
            {
                MarkRunProperties = _document.DefaultRun
            },
            _ctx);

    private void PlaceFloatingTable(TableModel table, TablePosition position, bool nextIsDisplaced)
    {
        // Placement is retried until it succeeds. The deferral says whether to move to the next
        // column or to a whole new page.
        var placement = FloatingTablePlacer.TryPlace(table, position, FloatingTableSnapshot(nextIsDisplaced),
            _floatOrder, _options, _blockFlow, _ctx, out var deferral, _footnoteReserver);
        while (placement is null)
        {
            // Any move during a balance reflow aborts the pass instead of flushing.
            if (_columnPass.IsReflowing)
            {
                _columnPass.Abort();
                return;
            }
            if (deferral == FloatingTablePlacer.FloatDeferral.NextColumn)
                AdvanceColumnOrPage();
            else
                FlushColumnPage();
            placement = FloatingTablePlacer.TryPlace(table, position, FloatingTableSnapshot(nextIsDisplaced),
                _floatOrder, _options, _blockFlow, _ctx, out deferral, _footnoteReserver);
        }
        CommitFloatingTablePlacement(placement);
        // The table's bookmarks take the page where the first piece landed, before continuations
        // move onto later pages.
        BlockBookmarkRecorder.Record(_bookmarkPages, table, _numbering.DisplayedNumber,
            _geom.Section.PageSetup.PageNumbering.Format);
        // Each continuation piece is placed on a freshly flushed page. It is never treated as
        // displaced.
        while (placement.Continuation is { } continuation)
        {
            if (_columnPass.IsReflowing)
            {
                _columnPass.Abort();
                return;
            }
            FlushColumnPage();
            placement = FloatingTablePlacer.PlaceContinuation(continuation, FloatingTableSnapshot(false),
                _floatOrder, _ctx, _footnoteReserver);
            CommitFloatingTablePlacement(placement);
        }
    }

    /// <summary>
    /// Example: with _floatOrder 10 and two cell anchors, the table was placed with 10, the anchors
    /// take 11 and 12, and the counter ends at 13.
    /// </summary>
    private void CommitFloatingTablePlacement(FloatingTablePlacer.Placement placement)
    {
        _floatingTables.Add(placement.Frame);
        _floatOrder++;
        foreach (var anchor in placement.CellAnchors)
        {
            int order = _floatOrder++;
            var column = _columnRegion.Current;
            _floats.Add(FloatResolver.Resolve(anchor.Object, order, _geom.Page, column.X, column.Width,
                in anchor, _ctx.Diagnostics, _ctx.Compatibility, false));
        }
        // The floor extension and side wrap zone make later body text flow below or beside the
        // table.
        if (placement.FloatFloorExtension is { } floorExtension)
            _exclusions.AddFloor(floorExtension, placement.Frame.WrapBounds, _columnRegion.Columns);
        if (placement.SideWrapZone is { } zone)
            _exclusions.AddZone(zone);
    }

    /// <summary>Places a run of paragraphs sharing one text frame.</summary>
    private void PlaceTextFrameRun(IReadOnlyList<DocumentBlock> blocks, int first, int last)
    {
        // The cast assumes every block in the run is a paragraph; any other block throws
        // InvalidCastException.
        var paragraphs = new ParagraphModel[last - first + 1];
        for (int i = first; i <= last; i++)
        {
            paragraphs[i - first] = (ParagraphModel)blocks[i];
            // Each block is recorded with the balance pass, just as PlaceBlock does for single
            // blocks.
            _columnPass.Record(blocks[i]);
        }
        // The first paragraph's frame properties size and wrap the whole run.
        var textFrame = paragraphs[0].Properties.TextFrame;
        var column = _columnRegion.Current;
        var placement = BodyTextFramePlacer.Place(paragraphs, textFrame, column.X, column.Width,
            _flowGeom.ContainerX, _flowGeom.ContentWidth, _geom.Page, _columnRegion.Cursor,
            _columnRegion.PendingSpaceAfter, _document.DefaultTabStop, _options, _blockFlow, _ctx);
        foreach (var laid in placement.Frames)
        {
            // Only the paragraph that is the body story's final block gets IsFinalBlockInStory,
            // through a copy made by the record's with expression.
            _blocks.Add(laid is ParagraphFrame paragraphFrame && ReferenceEquals(paragraphFrame.Paragraph, _finalBodyBlock)
                ? paragraphFrame with { IsFinalBlockInStory = true }
                : laid);
        }
        _pageTopUncharged = false;
        foreach (var paragraph in paragraphs)
            BlockBookmarkRecorder.Record(_bookmarkPages, paragraph, _numbering.DisplayedNumber,
                _geom.Section.PageSetup.PageNumbering.Format);
        var anchors = placement.Anchors;
        if (anchors is { Count: > 0 })
        {
            foreach (var anchor in anchors)
            {
                // Anchors inside the frame take the next order numbers and resolve against the
                // current column.
                int order = _floatOrder++;
                var anchorColumn = _columnRegion.Current;
                _floats.Add(FloatResolver.Resolve(anchor.Object, order, _geom.Page, anchorColumn.X,
                    anchorColumn.Width, in anchor, _ctx.Diagnostics, _ctx.Compatibility, false));
            }
        }
        // Only the fragment bottom is noted; the cursor is not moved here, so following text
        // depends on the wrap zone below to avoid the frame.
        _columnRegion.NoteFragmentBottom(placement.Rect.Y + placement.Rect.Height);
        if (TextFrameWrapZone(textFrame, placement.Rect) is { } zone)
            _exclusions.AddZone(zone);
    }

    private WrapZone? TextFrameWrapZone(TextFrameProperties textFrame, LayoutRect rect)
    {
        // No zone for a frame without wrapping or with zero height.
        if (textFrame.Wrap == TextFrameWrap.None || rect.Height <= 0d)
            return null;
        // NotBeside blocks the full column width. Otherwise the rectangle widens by the horizontal
        // spacing on both sides: x 100, width 200 and spacing 9 give x 91, width 218.
        var zoneRect = textFrame.Wrap == TextFrameWrap.NotBeside
            ? new LayoutRect(_columnRegion.Current.X, rect.Y, _columnRegion.Current.Width, rect.Height)
            : new LayoutRect(rect.X - textFrame.HSpacePoints, rect.Y, rect.Width + 2d * textFrame.HSpacePoints, rect.Height);
        return WrapZone.FromRect(zoneRect, FloatingWrapSide.Both);
    }

    private void PlaceBlock(DocumentBlock block, DocumentBlock? nextBlock = null, int keepRetreatTailLines = 0,
        int groupMembersFromHere = 1, bool keepGroupHeadsColumn = false)
    {
        // Every block is recorded with the balance pass before placement, floating tables
        // included.
        _columnPass.Record(block);
        // A positioned table bypasses fragment flow entirely and goes to the floating placer.
        if (block is TableModel { Properties.Position: { } position } table)
        {
            bool nextIsDisplaced = nextBlock is TableModel { Properties.Position: { } nextPosition }
                && FloatingTablePlacer.IsVerticallyDisplaced(nextPosition);
            PlaceFloatingTable(table, position, nextIsDisplaced);
            _pageTopUncharged = false;
            return;
        }
        // Page break before forces a flush only if the page already holds blocks or floating
        // tables, so an empty page does not produce an extra blank one.
        if (_options.ApplyKeepRules
            && block is ParagraphModel { Properties.PageBreakBefore: true }
            && (_blocks.Count > 0 || _floatingTables.Count > 0))
        {
            bool wasArmed = _columnPass.IsArmed;
            FlushColumnPage();
            // Re-arming with this block lets the balance pass start again from the block that
            // opened the new page.
            if (wasArmed)
                _columnPass.RearmAfterFlush(block, null, false, groupMembersFromHere);
        }
        PlaceBlockFragments(block, BlockLayout.Create(block, _document.DefaultTabStop, _options, _blockFlow),
            keepRetreatTailLines, false, groupMembersFromHere, keepGroupHeadsColumn);
    }

    /// <summary>
    /// Lays a block out fragment by fragment: drops the cursor below float floors
    /// and wrap bands, places the fragment, resolves its anchored floats and moves
    /// to the next column or page while the block continues.
    /// </summary>
    internal void PlaceBlockFragments(DocumentBlock block, IBlockLayout layout, int keepRetreatTailLines,
        bool bookmarksRecorded, int groupMembersFromHere = 1, bool keepGroupHeadsColumn = false)
    {
        // Each pass places one fragment; a continuation or a retry keeps the loop going until the
        // block completes or the balance pass aborts.
        IBlockLayout? current = layout;
        while (current is not null && !_columnPass.Aborted)
        {
            double cursorBefore = _columnRegion.Cursor;
            double? anchorBoxTop = null;
            double floor = _exclusions.FloorFor(_columnRegion.Current);
            // A cursor above a float floor drops to it unless an empty paragraph may sit above the
            // floor. The pending space after is discarded and the old cursor becomes the anchor
            // box top.
            if (_columnRegion.Cursor < floor)
            {
                var floorColumn = _columnRegion.Current;
                if (!FloatingTablePlacer.EmptyParagraphEscapesFloatFloor(block, floorColumn.X, floorColumn.Width,
                    _columnRegion.Cursor, _floatingTables))
                {
                    _columnRegion.Cursor = floor;
                    _columnRegion.PendingSpaceAfter = 0d;
                    anchorBoxTop = cursorBefore;
                }
            }
            // Moves the cursor below any wrap band it sits in. The last argument is true for
            // non-paragraph layouts.
            double snapped = FloatBandSnapper.SnapBelow(_exclusions.Bands, _columnRegion.Current,
                _columnRegion.Cursor, current is not ParagraphBlockLayout);
            // A table that fits no gap may still be pushed below a band it would straddle further
            // down.
            if (snapped <= _columnRegion.Cursor
                && current is TableBlockLayout tableLayout
                && FloatBandSnapper.StraddledBandBelow(_exclusions.Bands, _ctx, _columnRegion.Current,
                    ColumnBottom(), _columnRegion.Cursor, tableLayout, out double straddled))
                snapped = straddled;
            if (snapped > _columnRegion.Cursor)
            {
                _columnRegion.Cursor = snapped;
                _columnRegion.PendingSpaceAfter = 0d;
                anchorBoxTop = cursorBefore;
            }
            // Narrows the usable band around side wrap zones at the cursor.
            var (bandX, bandWidth) = _exclusions.SideWrapBandFor(current, _columnRegion.Cursor,
                _columnRegion.Current, ColumnBottom(), _ctx);
            // At most 16 drops past side segments, each recomputing the band, so the loop always
            // ends.
            for (int drops = 0; drops < 16; drops++)
            {
                if (_exclusions.SideSegmentDropFor(current, _columnRegion.Cursor, _columnRegion.Current,
                    ColumnBottom(), _ctx, bandX, bandWidth) is not { } drop)
                    break;
                _columnRegion.Cursor = drop;
                _columnRegion.PendingSpaceAfter = 0d;
                // ??= keeps the first pre-drop cursor when floors or bands already moved it.
                anchorBoxTop ??= cursorBefore;
                (bandX, bandWidth) = _exclusions.SideWrapBandFor(current, _columnRegion.Cursor,
                    _columnRegion.Current, ColumnBottom(), _ctx);
            }
            var band = new LayoutBand(bandX, _columnRegion.Cursor, bandWidth);
            var column = _columnRegion.Current;
            // Ink already on the column and the live footnote reserver are passed so the layout
            // can account for existing ink and reserve its footnotes.
            var placement = new BlockPlacement(OpenColumnHasInk(), _footnoteReserver)
            {
                PrecedingSpaceAfter = _columnRegion.PendingSpaceAfter,
                SpacingBeforeAtPageTop = SpacingBeforeAtPageTop(block),
                SizeWhitespaceLineFromMark = true,
                Wrap = new FloatWrapContext(_geom.Page, column.X, column.Width, _exclusions.Zones)
                {
                    TopAndBottomZones = true
                },
                AnchorBoxTop = anchorBoxTop,
                KeepRetreatTailLines = keepRetreatTailLines,
                BalancingCapActive = _columnPass.HasActiveCap && !_columnRegion.IsLastColumn,
                KeepGroupHeadsColumn = keepGroupHeadsColumn
            };
            // Tail lines and the heads-column flag apply to the first fragment only; continuations
            // get zero and false.
            keepRetreatTailLines = 0;
            keepGroupHeadsColumn = false;
            // Available height is column bottom minus cursor, so floors, bands and drops applied
            // above shrink it.
            var result = current.LayOut(band, ColumnBottom() - _columnRegion.Cursor, placement, _ctx);
            _columnRegion.NoteFragmentBottom(result.ContentBottomY ?? result.NextCursorY);

            // Each anchor takes a new order number and resolves against the column it was laid out
            // in.
            foreach (var anchor in result.Anchors)
            {
                int order = _floatOrder++;
                var anchorColumn = _columnRegion.Current;
                var floatFrame = FloatResolver.Resolve(anchor.Object, order, _geom.Page, anchorColumn.X,
                    anchorColumn.Width, in anchor, _ctx.Diagnostics, _ctx.Compatibility, false);
                _floats.Add(floatFrame);
                _pageTopUncharged = false;
                // Anchors carrying a ContainerX skip zone and band registration.
                if (anchor.ContainerX.HasValue)
                    continue;

                var sideZone = FloatResolver.SideZone(anchor.Object, floatFrame);
                if (sideZone is { } zone)
                    _exclusions.AddZone(zone);
                // A float with a usable side band wraps text beside it, so it needs no full-width
                // band.
                bool usableSideBand = anchor.Object.Wrap != FloatingWrap.TopAndBottom
                    && FloatResolver.HasUsableSideBand(anchor.Object, floatFrame, anchorColumn.X,
                        anchorColumn.Width, _ctx.Compatibility, sideZone);
                if (usableSideBand)
                    continue;
                // No band for a float without a band bottom or with one at or above its wrap top.
                if (FloatResolver.BandBottom(anchor.Object, floatFrame) is not { } bandBottom
                    || bandBottom <= floatFrame.WrapBounds.Y)
                    continue;
                // No band when the float's wrap area already reaches content placed above the
                // cursor.
                if (floatFrame.WrapBounds.Y < _columnRegion.Cursor
                    && _exclusions.ReachesPlacedContent(floatFrame.WrapBounds.Y,
                        Math.Min(_columnRegion.Cursor, bandBottom), floatFrame.WrapBounds,
                        _columnRegion.Columns, _blocks))
                    continue;
                // A flow-relative float's band starts at the higher of cursor and wrap top, never
                // above the column top.
                double bandTop = Math.Max(_columnRegion.Top,
                    FloatResolver.IsFlowRelativeVertical(anchor.Object.Vertical.RelativeFrom)
                        ? Math.Min(_columnRegion.Cursor, floatFrame.WrapBounds.Y)
                        : floatFrame.WrapBounds.Y);
                // Polygon wrap applies only to Tight or Through floats that carry a polygon.
                bool polygonWrap = (anchor.Object.Wrap is FloatingWrap.Tight or FloatingWrap.Through)
                    && anchor.Object.WrapPolygon is not null;
                // The band end is capped at the page bottom, and an empty or inverted band is
                // skipped.
                double bandEnd = FloatResolver.CapFloorAtPageBottom(bandBottom, _geom.Page);
                if (bandEnd > bandTop)
                    _exclusions.AddBand(bandTop, bandEnd, floatFrame.WrapBounds, polygonWrap, _columnRegion.Columns);
            }

            // Bookmarks are recorded once, on the page of the first fragment that produces a
            // frame.
            if (!bookmarksRecorded && result.Frame is not null)
            {
                BlockBookmarkRecorder.Record(_bookmarkPages, block, _numbering.DisplayedNumber,
                    _geom.Section.PageSetup.PageNumbering.Format);
                bookmarksRecorded = true;
            }

            switch (result.Outcome)
            {
                case FragmentOutcome.Complete:
                    // ShouldEmit may drop the frame while the cursor still advances below.
                    if (result.Frame is { } completeFrame && BlockFrameEmission.ShouldEmit(block, completeFrame))
                    {
                        _blocks.Add(completeFrame is ParagraphFrame finalFrame && ReferenceEquals(block, _finalBodyBlock)
                            ? finalFrame with { IsFinalBlockInStory = true }
                            : completeFrame);
                        if (completeFrame.Bounds.Height > 0d)
                            _pageTopUncharged = false;
                    }
                    // The fragment's trailing space after carries over into the next block's
                    // placement.
                    _columnRegion.Cursor = result.NextCursorY;
                    _columnRegion.PendingSpaceAfter = result.TrailingSpaceAfter;
                    current = null;
                    break;
                // A partial frame is kept on this page. A forced page break flushes, otherwise the
                // flow moves to the next column or page.
                case FragmentOutcome.Partial:
                {
                    if (result.Frame is { } partialFrame)
                    {
                        _blocks.Add(partialFrame);
                        if (partialFrame.Bounds.Height > 0d)
                            _pageTopUncharged = false;
                    }
                    bool wasArmed = _columnPass.IsArmed;
                    int pagesBefore = _pages.Count;
                    if (result.ForcedBreak == BreakKind.Page)
                        FlushColumnPage();
                    else
                        AdvanceColumnOrPage();
                    current = result.Continuation;
                    // When the move added a page while the pass was armed, it is re-armed with the
                    // block and its continuation.
                    if (wasArmed && _pages.Count > pagesBefore)
                        _columnPass.RearmAfterFlush(block, current, bookmarksRecorded, groupMembersFromHere);
                    break;
                }
                // No fragment fit: nothing is placed and current is left unchanged, so the same
                // layout retries after the column or page move.
                default:
                {
                    bool wasArmed = _columnPass.IsArmed;
                    int pagesBefore = _pages.Count;
                    AdvanceColumnOrPage();
                    if (wasArmed && _pages.Count > pagesBefore)
                        _columnPass.RearmAfterFlush(block, current, bookmarksRecorded, groupMembersFromHere);
                    break;
                }
            }
        }
        // Cleared after the whole block, and also after an abort.
        _sectionFirstBlockPending = false;
    }

    /// <summary>Starts a section on a fresh page with its own geometry, footnote
    /// reserver and first-page numbering.</summary>
    private void StartSectionOnNewPage(SectionModel section)
    {
        // The caller has already flushed or discarded the open page's blocks; the first section
        // starts with an empty list.
        _flowGeom = SectionGeometry.For(section);
        _geom = _flowGeom;
        _exclusions.ClearFloorsAndBands();
        _columnSeparators.Clear();
        _continuousSeamBlockCount = null;
        // A new reserver sized to the new section's content width and footnote columns.
        _footnoteReserver = new FootnoteReserver(
            _document, _geom.ContentWidth, _blockFlow, _options, _ctx,
            _geom.Section.PageSetup.DocGrid, _geom.Section.PageSetup.FootnoteColumnCount);
        _numbering.BeginSectionFirstPage(_geom.Section.PageSetup.PageNumbering);
        _columnRegion.RebuildBands(_flowGeom);
        // Numbering is set before the body bounds are resolved so the first-page header and footer
        // slots are chosen.
        double top = ResolveBodyTop();
        _bodyBottom = ResolveBodyBottom();
        _columnRegion.RestartAt(top, _blocks.Count);
        // The balance pass is armed so the section's columns can be balanced later.
        _columnPass.Arm();
    }

    /// <summary>Applies the new section's flow geometry from the current cursor
    /// down on a page that holds nothing yet.</summary>
    private void ApplyInSectionGeometryChange(SectionModel section)
    {
        // The outgoing separators are closed first. _geom stays, so the page keeps its previous
        // header and footer geometry.
        CloseColumnSeparators();
        _flowGeom = SectionGeometry.For(section);
        _columnRegion.RebuildBands(_flowGeom);
        // Restarting at the current cursor keeps content placed above in place.
        _columnRegion.RestartAt(_columnRegion.Cursor, _blocks.Count);
        _columnPass.Arm();
    }

    /// <summary>
    /// <see cref="SectionBreakType.Continuous"/> on the shared page: balances the
    /// outgoing columns, then continues below them with the new section's
    /// geometry, with a diagnostic when the content margins change.
    /// </summary>
    private void BeginMarginContinuation(SectionModel section)
    {
        // The outgoing columns are balanced under the outgoing section's grid and cell-float page
        // setup.
        using (_ctx.PushGrid(_flowGeom.Section.PageSetup.DocGrid))
        using (_ctx.PushCellFloatPage(_flowGeom.Section.PageSetup))
        {
            _columnPass.Balance(section.SourcePath);
        }
        CloseColumnSeparators();
        bool singleColumn = _columnRegion.ColumnCount == 1;
        // Captured before the rebuild, which replaces the region's geometry.
        double pendingSpaceAfter = _columnRegion.PendingSpaceAfter;
        double previousContainerX = _flowGeom.ContainerX;
        double previousContentWidth = _flowGeom.ContentWidth;
        _flowGeom = SectionGeometry.For(section);
        _numbering.ContinueOnSharedPage();
        // Marks the seam so FlushColumnPage can tell whether content followed it.
        _continuousSeamBlockCount = _blocks.Count;
        if (_flowGeom.ContainerX != previousContainerX || _flowGeom.ContentWidth != previousContentWidth)
            _ctx.Diagnostics.Add(new Diagnostic(
                "section-continuous-geometry-change", DiagnosticSeverity.Info,
                "A continuous section break changes the content margins mid-page; Phase 1 applies the new content width from the cursor down without reflowing content already placed above. See spec/features/section-breaks.md.",
                section.SourcePath));

        _columnRegion.RebuildBands(_flowGeom);
        // The new section starts at the fill bottom of the balanced columns.
        _columnRegion.RestartAt(_columnRegion.FillBottom, _blocks.Count);
        // An absorbed section mark supplies its own spacing after. Otherwise a single-column
        // outgoing section keeps its pending space, and a balanced multi-column one gets zero.
        _columnRegion.PendingSpaceAfter = section.AbsorbedMarkProperties is { } markProperties
            ? ParagraphSpacingMetrics.EffectiveSpacingAfter(markProperties, _ctx.Compatibility.HtmlParagraphAutoSpacing)
            : singleColumn ? pendingSpaceAfter : 0d;
        _columnPass.Arm();
    }

    /// <summary>
    /// <see cref="SectionBreakType.NextColumn"/> on the shared page: the new
    /// section resumes in the next column.
    /// </summary>
    private void BeginColumnMigration(SectionModel section)
    {
        // Only the flow geometry changes; header, footer and page bounds stay with _geom until the
        // next flush.
        _flowGeom = SectionGeometry.For(section);
        _numbering.ContinueOnSharedPage();
        _continuousSeamBlockCount = _blocks.Count;
        _columnRegion.RebuildBands(_flowGeom);
        // Balancing is turned off for the rest of this page.
        _columnPass.Disarm();
        _columnRegion.ResumeInNextColumn(_blocks.Count);
    }

    private PageTopSpacingBefore SpacingBeforeAtPageTop(DocumentBlock block)
    {
        // Spacing rules apply only while the page or column top is uncharged.
        if (!_pageTopUncharged)
            return PageTopSpacingBefore.None;
        if (_sectionFirstBlockPending)
            return PageTopSpacingBefore.Charge;
        // Page break before counts as a section's first block only when the compatibility option
        // says so; otherwise top spacing is suppressed.
        if (block is ParagraphModel { Properties.PageBreakBefore: true }
            && _ctx.Compatibility.PageBreakBeforeIsSectionFirst)
            return PageTopSpacingBefore.Charge;
        return PageTopSpacingBefore.Suppress;
    }

    // -- Checkpoint / restore

    /// <summary>
    /// Resumption point inside the page's flow: <c>null</c> at a seam, else the
    /// captured continuation of the block being placed.
    /// </summary>
    internal readonly record struct BlockCursor(BlockContinuationSnapshot? Continuation);

    /// <summary>
    /// Opaque snapshot of PageFlowState's page-accumulation state.
    /// </summary>
    internal sealed class PageCheckpoint
    {
        /// <summary>
        /// List states are kept as lengths, not copies, so Restore can only undo appends made since
        /// capture.
        /// </summary>
        internal ColumnRegion.Snapshot Region { get; init; }
        internal PageFloatExclusions.Snapshot Exclusions { get; init; }
        internal PageNumberSequence.Snapshot Numbering { get; init; }
        internal int FloatOrder { get; init; }
        internal bool PageTopUncharged { get; init; }
        internal bool SectionFirstBlockPending { get; init; }
        internal int? ContinuousSeamBlockCount { get; init; }
        internal double BodyBottom { get; init; }
        /// <summary>Section geometry at capture, restored on rewind.</summary>
        internal required SectionGeometry PageGeometry { get; init; }
        internal required SectionGeometry FlowGeometry { get; init; }
        internal int BlocksCount { get; init; }
        internal int FloatsCount { get; init; }
        internal int FloatingTablesCount { get; init; }
        /// <summary>The footnote reserver instance live at capture.</summary>
        internal required FootnoteReserver Reserver { get; init; }
        internal FootnoteReserver.Checkpoint ReserverCheckpoint { get; init; }
        /// <summary>
        /// Diagnostics added after capture are removed on restore.
        /// </summary>
        internal int DiagnosticsCount { get; init; }
        /// <summary>Pending page count at capture.</summary>
        internal int PendingPagesCount { get; init; }
        internal BlockCursor Cursor { get; init; }
        /// <summary>
        /// Only From creates instances.
        /// </summary>
        private PageCheckpoint()
        {
        }

        /// <summary>
        /// Snapshots <paramref name="state"/> plus <paramref name="cursor"/>.
        /// </summary>
        internal static PageCheckpoint From(PageFlowState state, BlockCursor cursor) =>
            new()
            {
                Region = state._columnRegion.Capture(),
                Exclusions = state._exclusions.Capture(),
                Numbering = state._numbering.Capture(),
                FloatOrder = state._floatOrder,
                PageTopUncharged = state._pageTopUncharged,
                SectionFirstBlockPending = state._sectionFirstBlockPending,
                ContinuousSeamBlockCount = state._continuousSeamBlockCount,
                BodyBottom = state._bodyBottom,
                PageGeometry = state._geom,
                FlowGeometry = state._flowGeom,
                BlocksCount = state._blocks.Count,
                FloatsCount = state._floats.Count,
                FloatingTablesCount = state._floatingTables.Count,
                Reserver = state._footnoteReserver,
                ReserverCheckpoint = state._footnoteReserver.Capture(),
                DiagnosticsCount = state._ctx.Diagnostics.Count,
                PendingPagesCount = state._pages.Count,
                Cursor = cursor
            };
    }

    /// <summary>
    /// Captures PageFlowState's page-accumulation state, together with the
    /// given block continuation.
    /// </summary>
    internal PageCheckpoint Capture(IBlockLayout? continuation = null) =>
        PageCheckpoint.From(this, new BlockCursor(BlockContinuationSnapshot.Capture(continuation)));

    /// <summary>Rewinds to a checkpoint taken on the same page; the diagnostics
    /// added since capture are removed and their once-keys forgotten.</summary>
    internal void Restore(PageCheckpoint checkpoint)
    {
        // Every check runs before the first truncation, so a refused restore changes none of the
        // page lists.
        if (_pages.Count != checkpoint.PendingPagesCount)
            throw new InvalidOperationException("Cannot restore a page checkpoint across a page flush: the pending-page count changed.");
        if (!ReferenceEquals(_footnoteReserver, checkpoint.Reserver))
            throw new InvalidOperationException("Cannot restore a page checkpoint across a page flush: the footnote reserver was replaced.");
        // Each list must have only grown since capture, or its captured prefix may be gone.
        CheckCarrierPrefix(_blocks.Count, checkpoint.BlocksCount, "blocks");
        CheckCarrierPrefix(_floats.Count, checkpoint.FloatsCount, "floats");
        CheckCarrierPrefix(_floatingTables.Count, checkpoint.FloatingTablesCount, "floatingTables");
        _exclusions.Validate(checkpoint.Exclusions);

        CheckCarrierPrefix(_ctx.Diagnostics.Count, checkpoint.DiagnosticsCount, "diagnostics");
        // The keys are read before the diagnostics are removed, since they come from the entries
        // about to go.
        var newOnce = CollectNewOnceKeys(checkpoint.DiagnosticsCount);

        ClipCarriers(_blocks, checkpoint.BlocksCount);
        ClipCarriers(_floats, checkpoint.FloatsCount);
        ClipCarriers(_floatingTables, checkpoint.FloatingTablesCount);
        _exclusions.Restore(checkpoint.Exclusions);
        // The reserver is the same instance as at capture, so it rewinds in place.
        _footnoteReserver.Restore(checkpoint.ReserverCheckpoint);
        if (_ctx.Diagnostics.Count > checkpoint.DiagnosticsCount)
            _ctx.Diagnostics.RemoveRange(checkpoint.DiagnosticsCount, _ctx.Diagnostics.Count - checkpoint.DiagnosticsCount);
        // Only keys first raised after capture are forgotten, so a diagnostic shown once before
        // capture is not repeated.
        _ctx.ForgetOnceKeys(newOnce);
        _columnRegion.Restore(checkpoint.Region);
        _floatOrder = checkpoint.FloatOrder;
        _numbering.Restore(checkpoint.Numbering);
        _pageTopUncharged = checkpoint.PageTopUncharged;
        _sectionFirstBlockPending = checkpoint.SectionFirstBlockPending;
        _continuousSeamBlockCount = checkpoint.ContinuousSeamBlockCount;
        _bodyBottom = checkpoint.BodyBottom;
        _geom = checkpoint.PageGeometry;
        _flowGeom = checkpoint.FlowGeometry;
        // Rewinds the block layout being placed at capture, if any.
        checkpoint.Cursor.Continuation?.RestoreInto();
    }

    /// <summary>The same rules <see cref="Restore"/> would apply, as a
    /// predicate — no state touched.</summary>
    internal bool CanRestore(PageCheckpoint checkpoint) =>
        _pages.Count == checkpoint.PendingPagesCount
        && ReferenceEquals(_footnoteReserver, checkpoint.Reserver)
        && _blocks.Count >= checkpoint.BlocksCount
        && _floats.Count >= checkpoint.FloatsCount
        && _floatingTables.Count >= checkpoint.FloatingTablesCount
        && _exclusions.CanRestore(checkpoint.Exclusions)
        && _ctx.Diagnostics.Count >= checkpoint.DiagnosticsCount;

    /// <summary>Code/source keys of the diagnostics added after <paramref name="from"/>
    /// that do not also occur before it.</summary>
    private HashSet<(string Code, string? SourcePath)> CollectNewOnceKeys(int from)
    {
        // Example: [A, B] before and [A, C] after from 2 collects {A, C}, then A is removed
        // because it also occurs before, leaving {C}.
        var keys = new HashSet<(string Code, string? SourcePath)>();

        var list = _ctx.Diagnostics;

        for (int i = from; i < list.Count; i++)
            keys.Add((list[i].Code, list[i].SourcePath));

        // The scan stops as soon as no key is left.
        for (int i = 0; i < from && keys.Count > 0; i++)
            keys.Remove((list[i].Code, list[i].SourcePath));

        return keys;
    }

    private static void CheckCarrierPrefix(int current, int captured, string name)
    {
        // Restore calls this before changing anything, so a shrunken list throws with the state
        // intact.
        if (current < captured)
            throw new InvalidOperationException(
                $"Cannot restore a page checkpoint: '{name}' shrank below its captured length since capture.");
    }

    private static void ClipCarriers<T>(List<T> list, int count)
    {
        // Nothing happens when the list is already at or below count.
        if (list.Count > count)
            list.RemoveRange(count, list.Count - count);
    }

    /// <summary>Blocks placed on the open page.</summary>
    internal int PlacedBlockCount => _blocks.Count;

    /// <summary>Block frames placed on the open page.</summary>
    internal IReadOnlyList<BlockFrame> ReplayPlacedBlocks => _blocks;

    /// <summary>Floats placed on the open page.</summary>
    internal IReadOnlyList<FloatingObjectFrame> ReplayPlacedFloats => _floats;
}
