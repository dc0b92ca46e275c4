using Lornetec.Docx.Layout.Model;

namespace Lornetec.Docx.Layout.Engine;

/// <summary>
/// Supplies a paragraph's lines one at a time. Lines are broken lazily by the paragraph's breaker
/// and buffered in a lookahead: a caller can peek the next line (<see cref="TryPeek"/>), confirm it
/// (<see cref="TakePeeked"/>), return lines it already took (<see cref="PushBack"/>), or rewind the
/// breaker to a line's own checkpoint to remeasure from there (<see cref="RewindTo"/>). A line's
/// float-wrap placement is resolved against the band it is laid on. <see cref="Save"/> and
/// <see cref="Restore"/> snapshot the breaker, when it exists, together with the buffer.
/// </summary>
internal sealed class ParagraphLineSupply
{
    /// <summary>
    /// The paragraph, tab stop, options and wrap placement are fixed for the supply's lifetime;
    /// only the breaker, lookahead and line counters change.
    /// </summary>
    private readonly ParagraphModel _paragraph;
    private readonly double _defaultTabStop;
    private readonly LayoutOptions _options;
    private readonly ParagraphWrapPlacement _wrapPlacement;

    /// <summary>
    /// Lookahead order is line order: index 0 is the next line to hand out, and PushBack inserts at
    /// the front to keep that order.
    /// </summary>
    private readonly List<ParagraphBlockLayout.LineUnit> _lookahead = [];
    private ParagraphFrameBuilder.ParagraphLineBreaker? _breaker;
    /// <summary>
    /// The index the next freshly broken line receives; RewindTo and Restore reset it so indices
    /// stay aligned with breaker checkpoints.
    /// </summary>
    private int _nextLineIndex;
    /// <summary>
    /// Count of leading empty line/column break-marker lines; those lines and the first line after
    /// them take the first-line indent.
    /// </summary>
    private int _leadingBreakMarkerLines;

    // Memoized result of SectionMarkLeadingBreakException; computed on first use.
    private bool? _sectionMarkLeadingBreak;

    public ParagraphLineSupply(
        ParagraphModel paragraph,
        double defaultTabStop,
        LayoutOptions options,
        ParagraphWrapPlacement wrapPlacement)
    {
        _paragraph = paragraph;
        _defaultTabStop = defaultTabStop;
        _options = options;
        _wrapPlacement = wrapPlacement;
        _lookahead = new List<ParagraphBlockLayout.LineUnit>();
    }

    /// <summary>
    /// Whether this paragraph carries a section break and opens with a line or column break, with no
    /// numbering-label text or image, while the compatibility profile lets such a leading break
    /// consume the first line. The answer is computed once and remembered.
    /// </summary>
    internal bool SectionMarkLeadingBreakException(LayoutContext ctx)
    {
        // The result depends on the context's compatibility profile, yet it is cached from the
        // first call, so later calls with another context get the same answer.
        if (_sectionMarkLeadingBreak is { } memoized) return memoized;

        bool result = ctx.Compatibility.SectionMarkLeadingBreakConsumesFirstLine
            && _paragraph.CarriesSectionBreak
            && _paragraph.Inlines is [Break { Kind: BreakKind.Line or BreakKind.Column }, ..]
            && !_paragraph.Inlines.Any(static inline =>
                inline is TextRun { IsNumberingLabel: true }
                    or ImageRunModel { IsNumberingLabel: true });
        _sectionMarkLeadingBreak = result;
        return result;
    }

    // No line is buffered and the breaker has produced every line.
    internal bool Exhausted => _lookahead.Count == 0 && _breaker!.Done;
    // Exactly one line is buffered and the breaker has produced every line.
    internal bool OneLineRemains => _lookahead.Count == 1 && _breaker!.Done;
    internal bool AllLinesBroken => _breaker!.Done;

    /// <summary>The number of lines currently buffered in the lookahead.</summary>
    internal int BufferedLineCount => _lookahead.Count;

    /// <summary>
    /// Creates the breaker on the first fragment; later fragments keep the one already created.
    /// </summary>
    internal void BeginFragment(LayoutContext ctx) =>
        _breaker ??= ParagraphFrameBuilder.CreateBreaker(_paragraph, _defaultTabStop, _options, ctx);

    /// <summary>
    /// Shifts any buffered lines that were laid against a different band edge so they start at
    /// <paramref name="band"/>'s edge, keeping their offset from it.
    /// </summary>
    internal void ReanchorTo(LayoutBand band)
    {
        // Each buffered line keeps the band X it was laid against, so only lines from another band
        // are shifted.
        if (_lookahead.Count <= 0) return;
        for (int i = 0; i < _lookahead.Count; i++)
        {
            if (_lookahead[i].BandX == band.X) continue;
            ParagraphBlockLayout.LineUnit unit = _lookahead[i];
            // The shift keeps the line's offset from its band: a line at X 72 on a band at 72
            // moves to 108 when reanchored to a band at 108.
            _lookahead[i] = unit with
            {
                Line = unit.Line.ShiftedTo(unit.Line.X + (band.X - unit.BandX)),
                BandX = band.X,
            };
        }
    }

    /// <summary>
    /// Removes lookahead[0], so it must follow a TryPeek that returned true; on an empty buffer it
    /// throws.
    /// </summary>
    internal void TakePeeked() => _lookahead.RemoveAt(0);

    internal void PushBack(in ParagraphBlockLayout.LineUnit unit) => _lookahead.Insert(0, unit);

    /// <summary>
    /// The range goes in ahead of anything still buffered, so pushed-back lines must come before
    /// the buffered ones and be given in their original order.
    /// </summary>
    internal void PushBackRange(IEnumerable<ParagraphBlockLayout.LineUnit> units) => _lookahead.InsertRange(0, units);

    /// <summary>
    /// Whether a line placed at <paramref name="placedTop"/> would land elsewhere or get different
    /// wrap segments if its placement were resolved again against <paramref name="band"/> and
    /// <paramref name="wrap"/>.
    /// </summary>
    internal bool ZonesInvalidate(LayoutBand band, in ParagraphBlockLayout.LineUnit unit, double placedTop, FloatWrapContext wrap)
    {
        // The line is checked with the indent of its own index, matching how it was first laid
        // out.
        int continuationIndent = LineIndentIndex(unit.LineIndex);
        LineConstraint constraint = LineConstraint.ForParagraphLine(
            band.X, band.Width, _paragraph.Properties, continuationIndent);
        (double top, var segments, _) = ResolveUnitPlacement(
            constraint, continuationIndent, placedTop, unit.Line, unit.Box, wrap);
        // A tolerance of 0.01 keeps rounding noise in the resolved top from counting as a move.
        return Math.Abs(top - placedTop) > 0.01 || !ParagraphWrapPlacement.SegmentsEqual(unit.Segments, segments);
    }

    /// <summary>
    /// Returns the next line without consuming it. A buffered line is reused when its wrap segments
    /// still match the band (its top is updated); otherwise the breaker is rewound to that line and a
    /// fresh line is laid out and buffered. Returns false when the breaker has no more lines.
    /// </summary>
    internal bool TryPeek(
        LayoutBand band,
        BlockPlacement placement,
        double y,
        LayoutContext ctx,
        bool forcedBreaksAreLineBreaks,
        out ParagraphBlockLayout.LineUnit unit)
    {
        var wrap = placement.Wrap;
        // A buffered line is checked against the constraint of its own line index, so a
        // continuation line keeps its continuation indent.
        if (_lookahead.Count > 0)
        {
            var unitEntry = _lookahead[0];
            // Without floats now or when the line was laid, there is nothing to re-resolve; only
            // the top moves to y.
            if (wrap is null && unitEntry.Segments is null)
            {
                unit = unitEntry with { Top = y };
                _lookahead[0] = unit;
                return true;
            }

            int continuationIndent = LineIndentIndex(unitEntry.LineIndex);
            var constraint = LineConstraint.ForParagraphLine(
                band.X, band.Width, _paragraph.Properties, continuationIndent);
            (double top, var segments, _) = ResolveUnitPlacement(
                constraint, continuationIndent, y, unitEntry.Line, unitEntry.Box, wrap);
            // Matching segments mean the line's breaks are still valid, so only its top is
            // refreshed.
            if (ParagraphWrapPlacement.SegmentsEqual(unitEntry.Segments, segments))
            {
                unit = unitEntry with { Top = top };
                _lookahead[0] = unit;
                return true;
            }
            // Remeasure fresh below — a lookahead entry stored against a different segment set is stale.
            RewindTo(unitEntry);
        }
        // Only reached with an empty lookahead, so false means the paragraph has no more lines.
        if (_breaker is null || _breaker.Done) { unit = default; return false; }

        unit = LayoutNextLine(band, placement, y, ctx);
        // A line counts as a leading marker only while it directly follows the markers already
        // counted; once a real line appears, the count stops growing.
        if (unit.LineIndex == _leadingBreakMarkerLines
            && unit.Line.ForcedBreakKind is BreakKind.Line or BreakKind.Column
            && ParagraphBlockLayout.IsEmptyMarkerLine(unit.Line)
            && !forcedBreaksAreLineBreaks
            && !SectionMarkLeadingBreakException(ctx))
            _leadingBreakMarkerLines++;
        _lookahead.Add(unit);
        return true;
    }

    /// <summary>
    /// The indent index a line is laid with: leading break-marker lines and the first line after them
    /// use the first-line indent (index 0); later lines use their own index.
    /// </summary>
    private int LineIndentIndex(int lineIndex)
        => lineIndex > _leadingBreakMarkerLines ? lineIndex : 0;

    /// <summary>
    /// Measures a line. When the placement sizes whitespace lines from the paragraph mark, a
    /// whitespace-only spacer or a paragraph-final page-break mark takes the paragraph's empty-line box.
    /// </summary>
    private ParagraphFrameBuilder.LineBox MeasureLine(
        ParagraphFrameBuilder.LineLayout line, BlockPlacement placement, LayoutContext ctx)
    {
        return placement.SizeWhitespaceLineFromMark
            && (line.IsWhitespaceOnlySpacer || IsPageBreakEmptyMark(line, placement, ctx))
                ? ParagraphFrameBuilder.EmptyLineBox(_paragraph, ctx)
                : ParagraphFrameBuilder.ResolveLine(
                    _paragraph.Properties.LineSpacing, line.Metrics, line.MinHeight, ctx.LineGrid,
                    _paragraph.Properties.SnapToGrid, line.SpacingBasisHeight);
    }

    /// <summary>
    /// Whether the line is the empty mark of a paragraph-final page break outside any table cell,
    /// while forced breaks are not treated as line breaks.
    /// </summary>
    private static bool IsPageBreakEmptyMark(ParagraphFrameBuilder.LineLayout line,
        BlockPlacement placement, LayoutContext ctx)
    {
        // Inside a table cell, or when forced breaks act as line breaks, the page-break mark is
        // measured like an ordinary line.
        return line.ForcedBreakKind == BreakKind.Page
            && line.BreakIsParagraphFinal
            && !placement.ForcedBreaksAreLineBreaks
            && ctx.CellContentDepth == 0
            && ParagraphBlockLayout.IsEmptyMarkerLine(line);
    }

    /// <summary>
    /// Breaks and measures the next line, resolving its float-wrap placement against its own height
    /// until top and segments settle (at most 16 attempts). A line that needs a wider band drops to
    /// the next clear top, or is laid at full band width when there is none.
    /// </summary>
    private ParagraphBlockLayout.LineUnit LayoutNextLine(
        LayoutBand band, BlockPlacement placement, double y, LayoutContext ctx)
    {
        var wrap = placement.Wrap;
        int lineIndex = _nextLineIndex++;
        // The checkpoint is taken before any breaking, so every retry and any later RewindTo
        // starts this line afresh.
        var checkpoint = _breaker!.Save();
        int continuationIndent = LineIndentIndex(lineIndex);
        var constraint = LineConstraint.ForParagraphLine(
            band.X, band.Width, _paragraph.Properties, continuationIndent);
        // The first placement uses a 1-point probe because the line's height is unknown until it
        // is broken and measured.
        double probeHeight = 1;
        // The empty-line box height, at least 1, stands in for the line's own height while floats
        // are being checked; with no floats it is unused.
        double ownHeight = wrap is null ? 0 : Math.Max(1, ParagraphFrameBuilder.EmptyLineBox(_paragraph, ctx).FitHeight);
        var (top, constrainedSegments, _) = _wrapPlacement.ResolveLinePlacement(
            constraint, continuationIndent, y, probeHeight, wrap, ownHeight, false);

        bool heightIsNotMonotonic = false;
        for (int iteration = 0; ; iteration++)
        {
            var repeat = _breaker;
            var lineConstraint = constraint with { Segments = constrainedSegments };
            var line = repeat.NextLine(lineConstraint);
            if (line.NeedsWiderBand)
            {
                // The failed attempt advanced the breaker, so it is rewound before retrying at a
                // lower top.
                _breaker.Rewind(checkpoint);
                var drop = _wrapPlacement.NextDropTop(constraint, top, probeHeight, ownHeight, wrap);
                // A drop must move down by more than 0.01 so the loop cannot stall at the same
                // top; after 16 iterations it stops dropping.
                if (drop is { } next && next.Item1 > top + .01 && iteration < 16)
                {
                    (top, constrainedSegments, _) = _wrapPlacement.ResolveLinePlacement(
                        constraint, continuationIndent, next.Item1, probeHeight, wrap, ownHeight, false);
                    // Once the line has dropped, later corrections resolve from the dropped top
                    // rather than from y, so the line is not pulled back above the float.
                    heightIsNotMonotonic = true;
                    continue;
                }
                ctx.Diagnostics.Add(new Diagnostic(
                    "floating-layout-not-converged",
                    DiagnosticSeverity.Warning,
                    "A float-constrained line found no clear band to drop to; it was laid at the full band width.",
                    _paragraph.SourcePath));
                // The breaker is at the checkpoint here, so this lays the same line without float
                // segments; the unit stores null segments to match.
                var unconstrained = _breaker.NextLine(constraint);
                var box = MeasureLine(unconstrained, placement, ctx);
                return new(unconstrained, box, lineIndex, band.X, top, null, checkpoint);
            }
            var currentBox = MeasureLine(line, placement, ctx);
            // With no floats the first measurement is final.
            if (wrap is null) return new(line, currentBox, lineIndex, band.X, top, constrainedSegments, checkpoint);
            probeHeight = StabilizationHeight(currentBox);
            // Placement is resolved again with the line's real measured height, which can change
            // both the top and the segments.
            var (correctedTop, correctedSegments, _) = ResolveUnitPlacement(constraint, continuationIndent, heightIsNotMonotonic ? top : y, line, currentBox, wrap);
            // Exact equality of the top is intended: the line has settled only when this pass
            // reproduces the values it was laid with.
            if (correctedTop == top && ParagraphWrapPlacement.SegmentsEqual(constrainedSegments, correctedSegments)) return new(line, currentBox, lineIndex, band.X, top, constrainedSegments, checkpoint);
            if (iteration >= 16)
            {
                ctx.Diagnostics.Add(new Diagnostic(
                    "floating-layout-not-converged",
                    DiagnosticSeverity.Warning,
                    "A line's float-wrap segments did not stabilise against its own height; the last attempt was kept.",
                    _paragraph.SourcePath));
                return new(line, currentBox, lineIndex, band.X, top, constrainedSegments, checkpoint);
            }
            // Before the next attempt the breaker goes back to the checkpoint so the line is
            // broken again against the corrected segments.
            _breaker.Rewind(checkpoint);
            top = correctedTop;
            constrainedSegments = correctedSegments;
        }
    }

    private static double StabilizationHeight(ParagraphFrameBuilder.LineBox box) =>
        Math.Max(1, Math.Min(box.FitHeight, box.Height));

    private (double, IReadOnlyList<LineSegment>?, bool) ResolveUnitPlacement(
        LineConstraint constraint, int continuationIndent, double candidateTop, ParagraphFrameBuilder.LineLayout line,
        ParagraphFrameBuilder.LineBox box, FloatWrapContext? wrap)
    {
        double stabilizationHeight = StabilizationHeight(box);
        return _wrapPlacement.ResolveLinePlacement(constraint, continuationIndent, candidateTop, stabilizationHeight, wrap, stabilizationHeight,
            HasNoContent(line));
    }

    /// <summary>Whether the line carries no runs, images, text boxes, shapes or math zones.</summary>
    private static bool HasNoContent(ParagraphFrameBuilder.LineLayout line) =>
        line.Runs.Count == 0 && line.Images.Count == 0 && line.TextBoxes.Count == 0 && line.Shapes.Count == 0 && line.MathZones.Count == 0;

    /// <summary>
    /// Resets the breaker to a line's own checkpoint and discards the lookahead, so the line and
    /// everything after it is laid out again. The count of leading break-marker lines is cut back to
    /// the rewound line's index.
    /// </summary>
    internal void RewindTo(in ParagraphBlockLayout.LineUnit entry)
    {
        _breaker!.Rewind(entry.Checkpoint);
        _nextLineIndex = entry.LineIndex;
        // Markers counted at or after the rewound index are dropped, since those lines will be
        // laid out and counted again.
        _leadingBreakMarkerLines = int.Min(_leadingBreakMarkerLines, entry.LineIndex);
        _lookahead.Clear();
    }

    internal readonly record struct SupplyState(
        ParagraphFrameBuilder.ParagraphLineBreaker.Checkpoint? BreakerCheckpoint,
        ParagraphFrameBuilder.ParagraphLineBreaker.JournalSnapshot? BreakerJournal,
        IReadOnlyList<ParagraphBlockLayout.LineUnit> Lookahead,
        int NextLineIndex,
        int LeadingBreakMarkerLines);

    /// <summary>
    /// The lookahead is copied into a new list, so later buffer changes do not alter the snapshot.
    /// </summary>
    internal SupplyState Save() => new(_breaker?.Save(), _breaker?.SaveJournal(), [.. _lookahead], _nextLineIndex, _leadingBreakMarkerLines);

    internal void Restore(in SupplyState state)
    {
        if (state.BreakerCheckpoint is { } checkpoint)
        {
            // A snapshot holding a checkpoint can only be restored onto a paragraph whose breaker
            // already exists.
            if (_breaker is null)
                throw new InvalidOperationException("Cannot restore a breaker checkpoint: this paragraph's breaker has not been created.");
            if (state.BreakerJournal is not { } journal)
                throw new InvalidOperationException("A breaker checkpoint without its journal snapshot — the snapshot is malformed (ContinuationState is only validly constructed by Snapshot()).");
            // The journal is restored before the rewind, so the checkpoint is applied to journal
            // state from the same snapshot.
            _breaker.RestoreJournal(journal);
            _breaker.Rewind(checkpoint);
        }
        else if (_breaker is not null)
        {
            // A snapshot taken before the breaker existed cannot undo its creation, so restoring
            // it is refused.
            throw new InvalidOperationException("Cannot restore a pre-layout snapshot onto a paragraph whose breaker has since been created.");
        }
        _lookahead.Clear();
        _lookahead.AddRange(state.Lookahead);
        _nextLineIndex = state.NextLineIndex;
        _leadingBreakMarkerLines = state.LeadingBreakMarkerLines;
    }
}
