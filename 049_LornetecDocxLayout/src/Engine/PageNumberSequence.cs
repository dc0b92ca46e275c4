using Lornetec.Docx.Layout.Model;

namespace Lornetec.Docx.Layout.Engine;

/// <summary>
/// The layout engine's running page-number state: tracks the printed page <i>displayed</i> for headers/footers
/// (which follows restartable section numbering) separately from the raw 1-based physical page position (which
/// only goes forward).
/// </summary>
/// <remarks>
/// Shared by the flat engine (<see cref="PageLayout"/>) and the grid engine (<see cref="Grid.GridPageLayout"/>).
/// </remarks>
internal sealed class PageNumberSequence
{
    // The physical page the *next* placed page will occupy.
    private int _nextPhysicalNumber = 1;

    // The page number the current page displays in headers/footers.
    private int _numberedPage;

    // The displayed number of the last page handed out; the next page without an explicit start continues from it.
    private int _lastFlushedNumberedPage;

    // The page index (0-based) within the current section's pagination stream, counted from the section's first
    // page. Advances before each page is placed; resets to 0 on a section's first page and after a shared-page
    // continuation.
    private int _pageIndexInSection;

    // Set by ContinueOnSharedPage; makes the next BeginNextPage reset the section page index.
    private bool _resetPageIndexOnFlush;

    // The start value snapshotted from a <w:pgNumType w:start> by ConsumeRestartOnSharedPage, consumed by the
    // next BeginNextPage after a shared-page continuation.
    private int? _pendingContinuousStart;

    /// <summary>The page number a placed page currently displays in headers/footers (<c>{PAGE}</c> rule).</summary>
    internal int DisplayedNumber => _numberedPage;

    /// <summary>The physical page the next placed page will occupy (reported as the page's actual pagination number).</summary>
    internal int NextPhysicalNumber => _nextPhysicalNumber;

    /// <summary>
    /// 0-based pagination-stream index of the page about to be placed within the current section.
    /// Always 0 for the first page of a section.
    /// </summary>
    internal int PageIndexInSection => _pageIndexInSection;

    /// <summary>True when the page about to be placed is the current section's first (index 0).</summary>
    internal bool IsFirstPageOfSection => _pageIndexInSection == 0;

    /// <summary>
    /// Resolves which variant of <paramref name="set"/> the page about to be placed should display,
    /// using the engine's current section context. Convenience wrapper over
    /// <see cref="HeaderBodyTopResolver.SelectSlot"/> that supplies the live section state.
    /// </summary>
    internal IReadOnlyList<DocumentBlock> SelectSlot(
        HeaderFooterSet set, bool hasTitlePage, bool evenAndOddHeaders) =>
        HeaderBodyTopResolver.SelectSlot(set, IsFirstPageOfSection, hasTitlePage, evenAndOddHeaders, _numberedPage);

    /// <summary>
    /// Starts a section's first page: resets the section page index and any pending restart, then publishes
    /// the page's number (an explicit <c>w:pgNumType/@w:start</c> or the running count).
    /// </summary>
    internal void BeginSectionFirstPage(PageNumbering numbering)
    {
        // All three fields are cleared together, so a shared-page reset or restart left over from
        // the previous section cannot leak into this one.
        _pageIndexInSection = 0;
        _resetPageIndexOnFlush = false;
        _pendingContinuousStart = null;
        AdvancePageNumber(numbering);
    }

    /// <summary>
    /// Advance for the next page in the current section's stream: after a shared-page continuation the page
    /// index resets to 0 and a pending restart, if any, is applied; otherwise the index increments and the
    /// page's number is published.
    /// </summary>
    internal void BeginNextPage(PageNumbering numbering)
    {
        if (_resetPageIndexOnFlush)
        {
            // After a shared-page continuation the index goes back to 0 instead of incrementing,
            // so this page counts as the first of its stream.
            _pageIndexInSection = 0;
            _resetPageIndexOnFlush = false;
            // A snapshotted restart bypasses AdvancePageNumber. The displayed number becomes start
            // + 1, and the last handed-out number is set to start.
            if (_pendingContinuousStart is { } restart)
            {
                _pendingContinuousStart = null;
                _lastFlushedNumberedPage = restart;
                // For example, a restart of 5 makes this page display 6, treating the shared
                // physical page as page 5.
                _numberedPage = restart + 1;
                return;
            }
        }
        else
        {
            // Only a page that follows normally within the stream moves the index past 0. That
            // means numbering.Start can apply only on an index-0 page.
            _pageIndexInSection++;
        }

        AdvancePageNumber(numbering);
    }

    /// <summary>
    /// Marks that the next stream continues on the same physical page, so the next
    /// <see cref="BeginNextPage"/> resets the section page index.
    /// </summary>
    internal void ContinueOnSharedPage()
    {
        // This only sets a flag. The index reset, and any restart captured by
        // ConsumeRestartOnSharedPage, take effect on the next BeginNextPage.
        _resetPageIndexOnFlush = true;
    }

    /// <summary>
    /// Snapshots the destination's <c>w:pgNumType/@w:start</c> for the page after a shared-page break.
    /// </summary>
    internal void ConsumeRestartOnSharedPage(PageNumbering numbering)
    {
        // A null Start clears any earlier snapshot, so BeginNextPage then continues the running
        // count.
        _pendingContinuousStart = numbering.Start;
    }

    /// <summary>
    /// Records the displayed number as the last handed-out one and returns the physical page number,
    /// advancing it.
    /// </summary>
    internal int TakePublishedPageNumber()
    {
        // Only a published page, or a parity blank, updates the running count. A page that is
        // begun but never taken does not advance later numbering.
        _lastFlushedNumberedPage = _numberedPage;
        return _nextPhysicalNumber++;
    }

    /// <summary>
    /// Whether a blank companion page is needed before <paramref name="section"/> so that its opening page
    /// lands on the parity its break requires. With an explicit <c>w:pgNumType/@w:start</c> this applies only
    /// under <c>EvenAndOddHeaders</c> and compares the start's parity with the next physical page's; otherwise
    /// the next displayed number is checked against the break type.
    /// </summary>
    internal bool NeedsParityBlank(SectionModel section, bool evenAndOddHeaders)
    {
        SectionBreakType start = section.Start;
        if (start is not (SectionBreakType.OddPage or SectionBreakType.EvenPage))
        {
            return false;
        }

        // With an explicit start, the check compares physical parity against the start's parity.
        // For example, next physical page 4 and start 1 differ, so a blank is needed when even/odd
        // headers are on.
        if (section.PageSetup.PageNumbering.Start is { } start2)
        {
            return evenAndOddHeaders && int.IsOddInteger(_nextPhysicalNumber) != int.IsOddInteger(start2);
        }

        // Without a start, the next displayed number decides. For example, last number 3 gives
        // next 4, which under OddPage needs a blank. OddEvenPage never needs one here.
        int next = _lastFlushedNumberedPage + 1;
        return start switch
        {
            SectionBreakType.EvenPage => int.IsOddInteger(next),
            SectionBreakType.OddPage => int.IsEvenInteger(next),
            _ => false,
        };
    }

    /// <summary>
    /// Takes the blank companion page's own (physical, published) numbers mimicking a normal page's increment:
    /// <see cref="NextPhysicalNumber"/> post-increments, the published number is the blank's own.
    /// </summary>
    internal (int Physical, int Published) TakeParityBlankNumbers()
    {
        // The blank consumes a displayed number, so the section's first page continues from the
        // blank's number + 1.
        int published = ++_lastFlushedNumberedPage;
        return (_nextPhysicalNumber++, published);
    }

    private void AdvancePageNumber(PageNumbering numbering)
    {
        // An explicit start applies only on index 0 pages. Every other page is the last handed-out
        // number + 1.
        _numberedPage = _pageIndexInSection == 0 && numbering.Start is { } start
            ? start
            : _lastFlushedNumberedPage + 1;
    }

    /// <summary>The complete mutable sequence state: captured/restored to undo a fit probe, so trial flows
    /// leave the numbering exactly as the real pagination would have.</summary>
    internal readonly record struct Snapshot(
        int PageNumber,
        int NumberedPage,
        int LastFlushedNumberedPage,
        int PageIndexInSection,
        bool ResetPageIndexOnFlush,
        int? SharedPageRestart);

    /// <summary>Captures the sequence state for <see cref="Restore"/> (fit-probe undo).</summary>
    internal Snapshot Capture() => new(
        _nextPhysicalNumber, _numberedPage, _lastFlushedNumberedPage,
        _pageIndexInSection, _resetPageIndexOnFlush, _pendingContinuousStart);

    /// <summary>Restores a captured sequence state (the inverse of <see cref="Capture"/>).</summary>
    internal void Restore(Snapshot snapshot)
    {
        // All six fields must be restored together. Missing one, such as the pending restart,
        // would make a real pass number pages differently from what the probe measured.
        _nextPhysicalNumber = snapshot.PageNumber;
        _numberedPage = snapshot.NumberedPage;
        _lastFlushedNumberedPage = snapshot.LastFlushedNumberedPage;
        _pageIndexInSection = snapshot.PageIndexInSection;
        _resetPageIndexOnFlush = snapshot.ResetPageIndexOnFlush;
        _pendingContinuousStart = snapshot.SharedPageRestart;
    }
}
