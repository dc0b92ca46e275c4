using Lornetec.Docx.Layout.Model;

namespace Lornetec.Docx.Layout.Engine;

/// <summary>
/// Computes, per page, the footnote area reserved at the bottom
/// (§17.11.11): the separator rule plus the measured height of every
/// note that fell on the page, balanced across the footnote columns
/// (§17.6.4). The state can be checkpointed and rolled back so a
/// provisional fit can restore it along with the footnote list.
/// </summary>
internal sealed class FootnoteReserver
{
    private readonly DocumentModel _document;
    private readonly double _contentWidth;
    private readonly IBlockFlow _flow;
    private readonly LayoutOptions _options;
    private readonly LayoutContext _ctx;
    private readonly List<(int NoteId, int RefIndex)> _notesOnPage = new();
    private readonly HashSet<int> _placedIds = new();
    private readonly List<double> _noteHeights = new();
    private readonly Dictionary<int, double> _noteHeightCache = new();
    // The owner band's grid (§17.16.5): footnote measurement runs at the
    // geometry of its page rather than the ambient per-block grid.
    private readonly DocGrid? _ownerGrid;
    private readonly int _footnoteColumns;
    private readonly double _footnoteColumnWidth;

    // The empty-footnote separator's height is constant per reserver, but
    // measuring it runs a full default-paragraph layout per page — memoise.
    private double? _separatorHeight;
    private double _areaHeight;

    public FootnoteReserver(
        DocumentModel document, double contentWidth,
        IBlockFlow flow, LayoutOptions options, LayoutContext ctx,
        DocGrid? ownerGrid, int footnoteColumns = 1)
    {
        _document = document;
        _contentWidth = contentWidth;
        _flow = flow;
        _options = options;
        _ctx = ctx;
        _ownerGrid = ownerGrid;
        // A column count of zero or less is treated as one column.
        _footnoteColumns = Math.Max(1, footnoteColumns);
        // Notes are measured at the width of one footnote column.
        _footnoteColumnWidth = ColumnBandBuilder.FootnoteColumnWidth(
            _contentWidth, _footnoteColumns);
    }

    public double AreaHeight
    {
        get => _areaHeight;
        private set => _areaHeight = value;
    }

    /// <summary>
    /// The clearance the separator needs beyond the default separator
    /// height (§17.11.11); nothing while no footnote is reserved.
    /// </summary>
    public double SeparatorClearancePoints
    {
        get
        {
            if (IsEmpty) return 0.0;
            var separator = SeparatorHeight();
            // Only the part above the default height counts, e.g. a 12 point separator gives 2.5
            // and a 9 point one gives 0.
            return Math.Max(0.0, separator - DefaultFootnoteSeparatorHeight);
        }
    }

    /// <summary>Whether no footnote has been reserved here yet.</summary>
    public bool IsEmpty => _notesOnPage.Count == 0;

    private static double DefaultFootnoteSeparatorHeight => 9.5;

    private double SeparatorHeight()
    {
        // The height is worked out once per reserver and reused on every page after that.
        if (_separatorHeight is { } height) return height;

        // Measure the separator in a scratch context pinned to the
        // owner band's grid.
        var scratch = _ctx.CreateScratch();
        // Measuring is pinned to the owner band's grid and kept out of any cell float page, so the
        // height does not change with wherever the call came from.
        scratch.ActiveGrid = _ownerGrid;
        scratch.CellFloatPage = null;
        double rule;
        var separator = _document.FootnoteSeparator;
        if (separator is { Count: > 0 })
        {
            rule = _flow.Measure(
                separator, _contentWidth, _document.DefaultTabStop, _options, scratch);
            // An authored separator never reserves less than the default 9.5 points.
            rule = Math.Max(rule, DefaultFootnoteSeparatorHeight);
        }
        else
        {
            // No authored separator: measure the default body paragraph
            // with its spacing and line spacing cleared, never below the
            // default separator height.
            var defaults = _document.DefaultBodyParagraph;
            if (defaults is not null)
            {
                // The clone keeps the document's default paragraph untouched when its spacing is
                // cleared.
                var properties = defaults.Properties with
                {
                    SpacingBefore = 0,
                    SpacingAfter = 0,
                    BeforeAutospacing = false,
                    AfterAutospacing = false,
                    LineSpacing = null,
                };
                var clean = defaults with { Properties = properties };
                rule = _flow.Measure(
                    [clean], _contentWidth, _document.DefaultTabStop,
                    _options, scratch);
                rule = Math.Max(rule, DefaultFootnoteSeparatorHeight);
            }
            else
            {
                rule = DefaultFootnoteSeparatorHeight;
            }
        }
        _separatorHeight = rule;
        return rule;
    }

    /// <summary>Reference keys of the notes reserved so far on this page.</summary>
    public IReadOnlyList<(int NoteId, int RefIndex)> NotesOnPage => _notesOnPage;

    /// <summary>
    /// Measured footnote-body heights, index-aligned with
    /// <see cref="NotesOnPage"/> — the items the §17.6.4 / §17.11.11
    /// balancer can redistribute across the footnote columns.
    /// </summary>
    public IReadOnlyList<double> NoteHeights => _noteHeights;

    /// <summary>The footnote column count the reservation divides across.</summary>
    public int FootnoteColumnCount => _footnoteColumns;

    /// <summary>
    /// The footnote references that are not already reserved on this
    /// page, in document order.
    /// </summary>
    public IReadOnlyList<(int NoteId, int RefIndex)> NewRefs(
        IEnumerable<(int NoteId, int RefIndex)> refs) =>
        [.. refs.Where(r => !_placedIds.Contains(r.NoteId) &&
                            _document.Footnotes.ContainsKey(r.NoteId))
            .DistinctBy(r => r.NoteId)];

    /// <summary>
    /// The added footnote-area height the given references would
    /// require — measured in a scratch context, charged only by the
    /// caller (before committing a fit or propagating a split).
    ///
    /// The added height is the *balanced*-column delta (§17.6.4 for
    /// the body, §17.11.11 separate footnote columns below): the
    /// footnote region is balanced the same way as the body, so the
    /// area grows by the increase in per-column height, not the whole
    /// new total.
    /// </summary>
    public double PeekDelta(IReadOnlyList<(int NoteId, int RefIndex)> newRefs)
    {
        // With no new references the area does not grow, not even by the separator.
        if (newRefs.Count == 0) return 0.0;
        var wasEmpty = IsEmpty;
        var scratch = _ctx.CreateScratch();
        scratch.ActiveGrid = _ownerGrid;
        scratch.CellFloatPage = null;

        // The full per-item height list after the prospective notes
        // arrive — existing items plus the prospective ones (measured
        // here and discarded). Balancing consumes all of them so the
        // delta reflects the last-column spread, not the lone tail.
        var heights = _noteHeights.ToList();
        foreach (var r in newRefs)
        {
            // References with no footnote body are skipped, so they add no height.
            if (!_document.Footnotes.TryGetValue(r.NoteId, out var note)) continue;
            // Heights are cached by note id and kept across Restore and Uncommit, so a retried fit
            // does not measure the same note again.
            if (!_noteHeightCache.TryGetValue(r.NoteId, out var nh))
            {
                nh = _flow.Measure(
                    note.Blocks, _footnoteColumnWidth, _document.DefaultTabStop,
                    _options, scratch);
                _noteHeightCache[r.NoteId] = nh;
            }
            heights.Add(nh);
        }

        // Both areas come from the same balancer, so the result is the rise in per-column height,
        // not the new notes' summed height.
        var oldArea = FootnoteColumnBalancer.BalancedHeight(
            _noteHeights, _footnoteColumns, 0d);
        var newArea = FootnoteColumnBalancer.BalancedHeight(
            heights, _footnoteColumns, 0d);
        // The separator is charged once, by the first batch on an empty page; later batches add
        // only the growth of the balanced column height.
        return (wasEmpty ? SeparatorHeight() : 0.0) + (newArea - oldArea);
    }

    /// <summary>
    /// Reserves the references' height, charging only the balanced-
    /// area delta rather than the whole prospective total.
    /// </summary>
    public void Commit(
        IReadOnlyList<(int NoteId, int RefIndex)> newRefs, double delta)
    {
        // The caller's delta is trusted as is; AreaHeight is not recomputed from the note list.
        AreaHeight += delta;
        foreach (var r in newRefs)
        {
            _notesOnPage.Add(r);
            // A note never measured by PeekDelta is recorded as zero height, which keeps
            // NoteHeights index-aligned with NotesOnPage.
            _noteHeights.Add(
                _noteHeightCache.TryGetValue(r.NoteId, out var h) ? h : 0.0);
            _placedIds.Add(r.NoteId);
        }
    }

    /// <summary>
    /// Captures the reservation state — the accumulated area, the
    /// per-page note count and the diagnostic count — for a later
    /// <see cref="Restore"/>.
    /// </summary>
    public Checkpoint Capture() => new(
        AreaHeight, _notesOnPage.Count, _ctx.Diagnostics.Count);
    /// <summary>
    /// Restores a previously captured reservation state, truncating
    /// every note reserved since and the diagnostics emitted since.
    /// </summary>
    public void Restore(Checkpoint checkpoint)
    {
        AreaHeight = checkpoint.AreaHeight;
        // Notes are taken off from the end, so the three parallel lists stay aligned and only
        // notes added after the checkpoint go.
        while (_notesOnPage.Count > checkpoint.NoteCount)
        {
            var last = _notesOnPage.Count - 1;
            _placedIds.Remove(_notesOnPage[last].NoteId);
            _notesOnPage.RemoveAt(last);
            _noteHeights.RemoveAt(last);
        }
        // Diagnostics from the abandoned fit are dropped too, so a trial that fails leaves no
        // trace.
        _ctx.TruncateDiagnosticsTo(checkpoint.DiagnosticCount);
    }

    /// <summary>
    /// Rolls back a <see cref="Commit"/>: the charged delta is released
    /// and the references' notes are removed from the page again.
    /// </summary>
    public void Uncommit(
        IReadOnlyList<(int NoteId, int RefIndex)> newRefs, double delta)
    {
        // Give back the same delta that Commit charged, or AreaHeight drifts away from the notes
        // that are still on the page.
        AreaHeight -= delta;
        // Work backwards through the refs and, for each id, remove its last entry on the page,
        // which undoes the Commit's appends.
        for (var i = newRefs.Count - 1; i >= 0; i--)
        {
            var id = newRefs[i].NoteId;
            _placedIds.Remove(id);
            for (var j = _notesOnPage.Count - 1; j >= 0; j--)
            {
                if (_notesOnPage[j].NoteId == id)
                {
                    _notesOnPage.RemoveAt(j);
                    _noteHeights.RemoveAt(j);
                    break;
                }
            }
        }
    }

    /// <summary>
    /// An opaque snapshot of the reservation state for
    /// <see cref="Capture"/> / <see cref="Restore"/>.
    /// </summary>
    internal readonly record struct Checkpoint(
        double AreaHeight, int NoteCount, int DiagnosticCount);
}
