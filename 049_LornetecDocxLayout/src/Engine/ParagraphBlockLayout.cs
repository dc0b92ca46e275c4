using Lornetec.Docx.Layout.Model;

namespace Lornetec.Docx.Layout.Engine;

/// <summary>
/// Lays a paragraph fragment by fragment under the block protocol: one <see cref="LayOut"/> call places
/// as many lines of this paragraph as fit into the caller's band/height budget and reports the next
/// split point (or Complete).
/// </summary>
internal sealed class ParagraphBlockLayout : IBlockLayout
{
  // Cap on the relayout attempts caused by floats invalidating already-placed lines; past it the last attempt is kept.
  internal const int MaxPlacementIterations = 16;

  private readonly ParagraphModel paragraph;
  private readonly ParagraphWrapPlacement wrapPlacement;
  private readonly ParagraphLineSupply lineSupply;
  private readonly ParagraphKeepRules keepRules;
  private bool spacingBeforeApplied;
  private bool anyLinePlaced;
  private bool resumeAfterPageBreak;

  public ParagraphBlockLayout(ParagraphModel paragraph, double defaultTabStop, LayoutOptions options)
  {
    this.paragraph = paragraph;
    wrapPlacement = new ParagraphWrapPlacement(paragraph);
    lineSupply = new ParagraphLineSupply(paragraph, defaultTabStop, options, wrapPlacement);
    keepRules = new ParagraphKeepRules(paragraph.Properties, options, lineSupply);
  }

  public FragmentResult LayOut(LayoutBand band, double availableHeight, BlockPlacement placement, LayoutContext ctx)
  {
    lineSupply.BeginFragment(ctx);
    wrapPlacement.Reset(ctx.Compatibility);
    // The flag is consumed immediately so it affects only the fragment right after the page break.
    bool stagedResume = resumeAfterPageBreak;
    resumeAfterPageBreak = false;
    // Cell contents and placements that treat forced breaks as line breaks continue the previous fragment's line.
    bool continuesLine = ctx.CellContentDepth > 0 || placement.ForcedBreaksAreLineBreaks;
    lineSupply.ReanchorTo(band);

    // Read before any line is placed, so it stays true for retried calls after Empty results.
    bool first = !anyLinePlaced;
    double spaceBefore = 0;
    bool spacingConsumed = false;
    // Spacing before is charged once per paragraph unless a forced break moves it to the
    // destination fragment.
    if (!spacingBeforeApplied)
    {
      double effective = ParagraphSpacingMetrics.EffectiveSpacingBefore(
          paragraph.Properties, placement, ctx.Compatibility.HtmlParagraphAutoSpacing, first);
      // HTML-mode auto spacing subtracts the preceding paragraph's bottom margin.
      spaceBefore = ctx.Compatibility.HtmlParagraphAutoSpacing
          ? Math.Max(0d, effective - placement.PrecedingSpaceAfter)
          : effective;
      spacingBeforeApplied = true;
      spacingConsumed = true;
      // A section-mark leading break drops the spacing before.
      if (!continuesLine && lineSupply.SectionMarkLeadingBreakException(ctx))
      {
        spaceBefore = 0d;
      }
    }

    // Only the first fragment of the paragraph carries the top border.
    double topBorder = first ? ParagraphSpacingMetrics.TopBorderReserve(paragraph.Properties) : 0d;

    FootnoteReserver footnotes = placement.Footnotes;
    double bodyBottom = band.Y + availableHeight;
    double cursor = band.Y + spaceBefore + topBorder; // the next line's unrounded top
    var placedLines = new List<PlacedLine>();
    bool overflow = false;
    bool collapsedEnder = false;
    Model.BreakKind? forcedBreak = null;
    int relayoutAttempts = 0;
    // Fixed at the first line's top and used as the wrap-zone and anchor reference for every line
    // of the fragment.
    double contentTop = cursor;
    var bottomFit = new PageBottomFit(paragraph, placement, ctx.Compatibility, continuesLine);

    // Admission per line: a line that does not fit overflows once the page or the fragment already holds
    // content, unless the verdict allows it to overhang. A forced page or column break ends the fragment
    // after its line.
    while (lineSupply.TryPeek(band, placement, cursor, ctx, continuesLine, out LineUnit peeked))
    {
      if (placement.Wrap != null && peeked.Line.Floats.Count > 0)
      {
        // The floats sharing this line register their wrap zones; the line is re-peeked while the
        // registration changes its own wrap segments.
        int lineZoneRound = 0;
        // The loop is capped at five re-peeks: on the fifth change the diagnostic is logged and
        // the current peek is kept.
        while (wrapPlacement.RegisterLineFloatZones(peeked, contentTop, placement.AnchorBoxTop ?? band.Y, placement.Wrap))
        {
          if (lineZoneRound == 4)
          {
            ctx.Diagnostics.Add(new Diagnostic("floating-layout-not-converged", DiagnosticSeverity.Warning,
                "A float anchored on this line kept invalidating the line's own wrap segments; the last attempt was kept.", paragraph.SourcePath));
            break;
          }

          // Rewinding before the re-peek lets the same line be measured again against the newly
          // registered zones instead of consuming the next one.
          lineSupply.RewindTo(peeked);
          if (!lineSupply.TryPeek(band, placement, cursor, ctx, continuesLine, out peeked))
            break;

          lineZoneRound++;
        }

        // When an earlier placed line is invalidated, the loop restarts from that line's top
        // without admitting the current peek, because the supply was rewound.
        if (AppendOrReplaceLastForLineFloats(placedLines, band, placement, footnotes, ref cursor, ref bodyBottom, ref relayoutAttempts, ctx))
          continue;
      }

      IReadOnlyList<(int Column, int RefId)> peekedRefs = footnotes?.NewRefs(peeked.Line.FootnoteRefs) ?? Array.Empty<(int, int)>();
      double increase = footnotes?.PeekDelta(peekedRefs) ?? 0;
      // The bottom is tested after subtracting this line's footnote growth, so a line only fits if
      // its new notes fit beneath it too.
      PageBottomFit.Verdict judgement = bottomFit.Judge(peeked, bodyBottom - increase, lineSupply.OneLineRemains, placedLines.Count == 0, spaceBefore, footnotes, peekedRefs);
      bool fits = judgement.Fits;
      // The first line of an empty page is always admitted even when it does not fit, so a
      // fragment never comes back empty on a fresh page.
      if (!fits && (placement.PageHasContent || placedLines.Count > 0) && !judgement.MayOverhang)
      {
        overflow = true;
        break;
      }

      lineSupply.TakePeeked();
      // Reaching here without fitting means the line was forced onto an otherwise empty body; when
      // new notes added height, they are what overflowed.
      if (!fits && increase > 0)
      {
        ctx.Diagnostics.Add(new Diagnostic("footnote-too-tall", DiagnosticSeverity.Warning,
            "A footnote's content is too tall to fit even on an empty page body; the referencing line was placed and the note overflows the page-bottom area (Phase 2 splits it).", paragraph.SourcePath));
      }

      footnotes?.Commit(peekedRefs, increase);
      ParagraphFrameBuilder.LineBox lineBox = peeked.Box;
      // Collapsing applies only when the paragraph resumes after a page break and this empty
      // marker is its sole and final line.
      if (stagedResume && placedLines.Count == 0 && lineSupply.Exhausted && IsEmptyMarkerLine(peeked.Line))
      {
        // An empty marker line left over after a page break collapses instead of taking a line's height.
        lineBox = new ParagraphFrameBuilder.LineBox(0, 0);
        collapsedEnder = true;
      }
      else if (continuesLine
          && peeked.Line.ForcedBreakKind is Model.BreakKind.Page or Model.BreakKind.Column
          && IsEmptyMarkerLine(peeked.Line))
      {
        // An empty break marker line in a continued fragment takes no height.
        lineBox = new ParagraphFrameBuilder.LineBox(0, 0);
      }
      placedLines.Add(new PlacedLine(peeked with { Box = lineBox }, peeked.Top, peekedRefs, increase));
      // The body bottom shrinks by each committed footnote growth, so later lines are judged
      // against the reduced height.
      bodyBottom -= increase;
      cursor = peeked.Top + lineBox.Height;
      if (peeked.Line.ClearFloats != Model.BreakClear.None
          && placement.Wrap is { } clearWrap)
        cursor = Math.Max(cursor, WrapBands.ClearY(clearWrap.PageZones.Zones, wrapPlacement.LocalZones, band.X, band.Width, cursor, peeked.Line.ClearFloats));
      // In continued-line mode, page and column breaks are kept inside the fragment instead of
      // ending it.
      if (!continuesLine && peeked.Line.ForcedBreakKind is Model.BreakKind.Page or Model.BreakKind.Column)
      {
        forcedBreak = peeked.Line.ForcedBreakKind;
        break;
      }
    }

    // Keep rules run only after an overflow with lines already placed; when they defer the whole
    // paragraph the fragment reports Empty and no state flag such as anyLinePlaced is set.
    if (overflow && placedLines.Count > 0 && keepRules.ApplyKeepDeferral(
            placedLines, placement.PageHasContent, footnotes,
            placement.BalancingCapActive && ctx.Compatibility.BalancedFragmentsKeepTwoLines))
      return FragmentResult.Empty;

    if (placedLines.Count == 0)
      return FragmentResult.Empty;

    // Break retreat may pull lines back from the end of the list, so the last line and content
    // bottom are read only after it.
    keepRules.ApplyBreakRetreat(placedLines, placement, forcedBreak, footnotes);

    anyLinePlaced = true;
    var content = new List<LineFrame>(placedLines.Count);
    for (int i = 0; i < placedLines.Count; i++)
    {
      PlacedLine placed = placedLines[i];
      content.Add(ParagraphFrameBuilder.BuildLineFrame(placed.Unit.Line, placed.Unit.LineIndex, placed.Top, placed.Unit.Box));
    }

    ParagraphFrame frame = ParagraphFrameBuilder.CreateParagraphFrame(paragraph, content) with
    {
      IsFirstFragment = first,
      // The fragment's full flow band, used when placing the paragraph's floats.
      FlowBand = (band.X, band.Width),
    };

    IReadOnlyList<AnchorPlacement> anchors = CollectFloatAnchors(placedLines, contentTop, placement.AnchorBoxTop ?? band.Y);

    PlacedLine last = placedLines[placedLines.Count - 1];
    double contentBottom = last.Top + last.Unit.Box.Height;

    // Spacing after and the bottom border are charged only on the final fragment; a collapsed
    // ender carries neither.
    if (lineSupply.Exhausted)
    {
      double spaceAfter = collapsedEnder ? 0d : ParagraphSpacingMetrics.EffectiveSpacingAfter(paragraph.Properties, ctx.Compatibility.HtmlParagraphAutoSpacing);
      double bottom = contentBottom + spaceAfter + (collapsedEnder ? 0d : ParagraphSpacingMetrics.BottomBorderReserve(paragraph.Properties));
      FragmentResult complete = FragmentResult.Complete(
          frame with { IsFinalFragment = true, ShadingSpaceAfter = spaceAfter },
          bottom - band.Y,
          bottom) with { Anchors = anchors, TrailingSpaceAfter = spaceAfter };
      return complete;
    }

    // Set only for page breaks, and read once at the start of the next call to permit the
    // empty-marker collapse.
    resumeAfterPageBreak = forcedBreak == Model.BreakKind.Page;
    ForcedBreakCharges.Charges charges = ForcedBreakCharges.Resolve(
        forcedBreak, placedLines, spacingConsumed, lineSupply.SectionMarkLeadingBreakException(ctx), band.Y, ctx.Compatibility);
    // The spacing flag resets so the next LayOut call computes the spacing before again.
    if (charges.SpacingBeforeMovesToDestination)
    {
      // The spacing before is applied again on the destination fragment.
      spacingBeforeApplied = false;
    }

    FragmentResult partial = FragmentResult.Partial(
        frame with { IsFinalFragment = false },
        contentBottom - band.Y,
        contentBottom,
        this,
        forcedBreak) with
    {
      Anchors = anchors,
      ContentBottomY = charges.SourceContentBottomY,
    };
    return partial;
  }

  /// <summary>
  /// A line counts as an empty marker only when it holds no runs, objects, floats, leaders or tab
  /// decorations.
  /// </summary>
  internal static bool IsEmptyMarkerLine(ParagraphFrameBuilder.LineLayout line)
    => line.Runs.Count == 0 && line.Images.Count == 0 && line.TextBoxes.Count == 0
        && line.Shapes.Count == 0 && line.MathZones.Count == 0 && line.Floats.Count == 0
        && line.LeaderFills.Count == 0 && line.TabDecorations.Count == 0;

  private static IReadOnlyList<AnchorPlacement> CollectFloatAnchors(List<PlacedLine> lines, double bottom, double paragraphTop)
  {
    // The list is allocated only once a line has floats.
    List<AnchorPlacement>? floats = null;
    foreach (PlacedLine placed in lines)
    {
      ParagraphFrameBuilder.LineLayout line = placed.Unit.Line;
      if (line.Floats.Count == 0)
        continue;

      var lineRect = new Model.LayoutRect(line.X, placed.Top, line.Width, placed.Unit.Box.Height);
      foreach (ParagraphFrameBuilder.PlacedFloat floating in line.Floats)
        (floats ??= new List<AnchorPlacement>()).Add(new AnchorPlacement(floating.Object, lineRect, floating.MarkerX, bottom, paragraphTop));
    }

    return floats ?? new List<AnchorPlacement>();
  }

  /// <summary>
  /// Finds the first placed line whose wrap segments were invalidated by newly registered float zones,
  /// takes it and every later line back (uncommitting their footnotes), and rewinds the line supply so
  /// they are laid out again from that line's top. Returns false when nothing was invalidated or the
  /// relayout cap was reached.
  /// </summary>
  private bool AppendOrReplaceLastForLineFloats(List<PlacedLine> placedLines, LayoutBand band, BlockPlacement placement, FootnoteReserver reserver, ref double cursor, ref double bodyBottom, ref int relayoutAttempts, LayoutContext ctx)
  {
    // Without local zones nothing was registered on this fragment, so no placed line can be
    // invalidated.
    if (wrapPlacement.LocalZones == null || placedLines.Count == 0)
      return false;

    FloatWrapContext wrap = placement.Wrap!;
    int firstInvalid = -1;
    for (int i = 0; i < placedLines.Count; i++)
    {
      PlacedLine placed = placedLines[i];
      if (lineSupply.ZonesInvalidate(band, placed.Unit, placed.Top, wrap))
      {
        firstInvalid = i;
        break;
      }
    }

    if (firstInvalid < 0)
      return false;

    // Each successful rewind counts; on the seventeenth invalidation the current lines are kept
    // and the loop proceeds.
    if (relayoutAttempts >= MaxPlacementIterations)
    {
      ctx.Diagnostics.Add(new Diagnostic("floating-layout-not-converged", DiagnosticSeverity.Warning,
          "A mid-paragraph float's wrap band kept invalidating already-placed lines of the same paragraph; the last attempt was kept.", paragraph.SourcePath));
      return false;
    }

    relayoutAttempts++;
    LineUnit rewindUnit = placedLines[firstInvalid].Unit;
    // Footnotes are uncommitted from the last line back, restoring both the reserver and the body
    // bottom before the lines are removed.
    for (int i = placedLines.Count - 1; i >= firstInvalid; i--)
    {
      PlacedLine removed = placedLines[i];
      reserver?.Uncommit(removed.NewRefs, removed.Delta);
      bodyBottom += removed.Delta;
    }

    placedLines.RemoveRange(firstInvalid, placedLines.Count - firstInvalid);
    lineSupply.RewindTo(rewindUnit);
    // The relaid first line starts at the invalidated line's own top, not at the current cursor.
    cursor = rewindUnit.Top;
    return true;
  }

  /// <summary>
  /// Captures everything the next fragment needs; Restore must write back the same fields or a
  /// resumed paragraph repeats spacing or lines.
  /// </summary>
  internal ContinuationState Snapshot()
  {
    ParagraphLineSupply.SupplyState supply = lineSupply.Save();
    return new ContinuationState(
        supply.BreakerCheckpoint,
        supply.BreakerJournal,
        supply.Lookahead,
        supply.NextLineIndex,
        supply.LeadingBreakMarkerLines,
        spacingBeforeApplied,
        anyLinePlaced,
        resumeAfterPageBreak);
  }

  internal void Restore(ContinuationState state)
  {
    lineSupply.Restore(new ParagraphLineSupply.SupplyState(
        state.BreakerCheckpoint,
        state.BreakerJournal,
        state.Lookahead,
        state.NextLineIndex,
        state.LeadingBreakMarkerLines));
    spacingBeforeApplied = state.SpacingBeforeApplied;
    anyLinePlaced = state.AnyLinePlaced;
    resumeAfterPageBreak = state.ResumeAfterPageBreak;
  }

  internal readonly record struct LineUnit(
      ParagraphFrameBuilder.LineLayout Line,
      ParagraphFrameBuilder.LineBox Box,
      int LineIndex,
      double BandX,
      double Top,
      IReadOnlyList<LineSegment> Segments,
      ParagraphFrameBuilder.ParagraphLineBreaker.Checkpoint Checkpoint);

  /// <summary>
  /// Delta is the footnote height committed with this line and NewRefs are the notes it introduced;
  /// both are undone when the line is taken back.
  /// </summary>
  internal readonly record struct PlacedLine(
      LineUnit Unit,
      double Top,
      IReadOnlyList<(int Column, int RefId)> NewRefs,
      double Delta);

  internal readonly record struct ContinuationState(
      ParagraphFrameBuilder.ParagraphLineBreaker.Checkpoint? BreakerCheckpoint,
      ParagraphFrameBuilder.ParagraphLineBreaker.JournalSnapshot? BreakerJournal,
      IReadOnlyList<LineUnit> Lookahead,
      int NextLineIndex,
      int LeadingBreakMarkerLines,
      bool SpacingBeforeApplied,
      bool AnyLinePlaced,
      bool ResumeAfterPageBreak);
}
