/*
 * Breaks one paragraph into lines on demand by walking a measured item list from a moving cursor.
 * The constructor settles the paragraph-wide settings once: alignment, punctuation hanging, tab
 * stops, hyphenation and the paragraph-mark font. Each NextLine call builds a LineBuilder for the
 * first segment of the given constraint and places any carried item first. It then consumes items
 * until a forced break, an overflow or the end of the list. Lines are finished through
 * CompleteLine, or through SkipLine when nothing can sit on a constrained line. The cursor, the
 * wrap flag and the hyphenated-line count persist between calls, and Save/Rewind and the journal
 * snapshots capture and restore that state.
 */
using Lornetec.Docx.Layout.Fonts;
using Lornetec.Docx.Layout.Model;
using Lornetec.Docx.Layout.Text;

namespace Lornetec.Docx.Layout.Engine;

internal static partial class ParagraphFrameBuilder
{
    /// <summary>
    /// A streaming line breaker for one paragraph: feed it successive lines' horizontal constraints
    /// via <see cref="NextLine"/> and it produces one wrapped line at a time — so the flow layouter
    /// can ask for the next line's width only once the previous line's bottom (and the floats below
    /// it) are known.
    /// The per-run measuring work (resolving fonts, shaping each run) happens once, up front.
    /// </summary>
    internal sealed partial class ParagraphLineBreaker
    {
        /// <summary>
        /// Items built once by the constructor; NextLine reads them from _pos onward, and a hyphen
        /// split overwrites the entry at _pos with its tail.
        /// </summary>
        private readonly List<LineItem> _items;
        /// <summary>
        /// Each pair records an index in _items and the item that stood there before it was
        /// overwritten by a hyphen split.
        /// </summary>
        private readonly List<(int Index, LineItem Item)> _itemEdits = [];
        private readonly TextAlignment _alignment;
        private readonly bool _bidi;
        /// <summary>
        /// Set only when the paragraph allows overflow punctuation and East Asian layout is on; it
        /// reaches the LineBuilder only through the combined flag passed in CreateLineBuilder.
        /// </summary>
        private readonly bool _hangPunctuation;
        /// <summary>
        /// Stricter than _hangPunctuation: it also needs the East Asian default context, top-level
        /// text (CellContentDepth 0), and either the unjustified-hang compatibility flag or
        /// justified alignment.
        /// </summary>
        private readonly bool _hangTrailingPunctuation;
        private readonly VerticalTextAlignment _verticalAlignment;
        private readonly FontMetrics _markMetrics;
        private readonly RunProperties _markStyle;
        private readonly ResolvedFont _markFont;
        private readonly IReadOnlyList<TabStop> _tabStops;
        private readonly IReadOnlyList<double> _barTabPositions;
        private readonly double _defaultTabStop;
        private readonly Hyphenator? _hyphenator;
        private readonly HyphenationOptions _hyphenation;
        private readonly LayoutContext _ctx;
        /// <summary>
        /// Incremented by the two hyphenating exits of NextLine and reset to zero by every other
        /// line ending, so it counts a run of hyphen-ended lines.
        /// </summary>
        private int _consecutiveHyphenatedLines;
        /// <summary>
        /// Index of the next item in _items that has not yet been placed; it survives across
        /// NextLine calls.
        /// </summary>
        private int _pos;
        /// <summary>
        /// Index of the tab item that left a pending tab on the current line, or -1; reset at the
        /// start of each line and used to rewind _pos to the tab when its following text is
        /// dropped.
        /// </summary>
        private int _lastTabBreakIndex = -1;
        /// <summary>
        /// Item that NextLine places before reading from _pos; it is taken and cleared at the start
        /// of a line, and put back when a constrained line has to be skipped.
        /// </summary>
        private LineItem? _carry;
        private bool _done;
        /// <summary>
        /// True when the previous line ended by wrapping rather than by a forced break. The next
        /// line then drops a leading space, and a positional tab at its start takes the break
        /// style.
        /// </summary>
        private bool _afterWrap;

        /// <summary>
        /// Alignment precedence: a math alignment wins over the paragraph alignment, and a
        /// text-frame horizontal alignment overrides both. The alignment must be set before
        /// _hangTrailingPunctuation, which reads it.
        /// </summary>
        public ParagraphLineBreaker(ParagraphModel paragraph, double defaultTabStop, LayoutOptions options, LayoutContext ctx)
        {
            _alignment = TryGetMathAlignment(paragraph, ctx.Document.Math, out var mathAlignment)
                ? mathAlignment
                : paragraph.Properties.Alignment;
            if (FrameHorizontalAlignment(paragraph.Properties.TextFrame) is { } frameAlignment)
            {
                _alignment = frameAlignment;
            }
            _bidi = paragraph.Properties.Bidi;
            // Exact line spacing forces Auto vertical text alignment, whatever the paragraph
            // requests.
            _verticalAlignment = paragraph.Properties.LineSpacing is { Rule: LineSpacingRule.Exact }
                ? VerticalTextAlignment.Auto
                : paragraph.Properties.VerticalTextAlignment;
            _hangPunctuation = paragraph.Properties.OverflowPunctuation && ctx.Compatibility.EastAsianLayout;
            _hangTrailingPunctuation = paragraph.Properties.OverflowPunctuation
                && ctx.Compatibility.EastAsianDefaultContext
                && ctx.CellContentDepth == 0
                && (ctx.Compatibility.EastAsianTrailingPunctHangsUnjustified || _alignment == TextAlignment.Justify);
            _tabStops = paragraph.Properties.TabStops;
            // Bar tabs are collected by position only, for the LineBuilder; the full stop list is
            // still kept in _tabStops for ordinary tab resolution.
            _barTabPositions = [.. _tabStops.Where(t => t.Alignment == TabAlignment.Bar).Select(t => t.Position)];
            _defaultTabStop = defaultTabStop;
            _ctx = ctx;
            _hyphenation = ctx.Document.Hyphenation;
            // Null when automatic hyphenation is off or the paragraph suppresses it; several paths
            // in NextLine test for null to decide whether hyphenation or whole-word keeping
            // applies.
            _hyphenator = _hyphenation.AutoHyphenation && !paragraph.Properties.SuppressHyphenation
                ? Hyphenator.For(_hyphenation.Language)
                : null;
            _markStyle = ResolveMarkStyle(paragraph);
            (_markFont, _markMetrics) = ResolveFontAndMetrics(_markStyle, ctx);
            _items = BuildItems(paragraph, ctx);
        }

        public bool Done => _done;

        /// <summary>
        /// A checkpoint lets the flow layouter try a line against one constraint and roll the
        /// breaker back if the result is rejected.
        /// </summary>
        public Checkpoint Save() => Checkpoint.Of(this);

        public void Rewind(in Checkpoint checkpoint) => checkpoint.RestoreTo(this);

        internal JournalSnapshot SaveJournal() => JournalSnapshot.Of(this);

        internal void RestoreJournal(in JournalSnapshot snapshot) => snapshot.RestoreTo(this);

        /// <summary>
        /// Returns exactly one line per call, or a skipped line; each exit leaves _pos at the first
        /// item the next call must place.
        /// </summary>
        public LineLayout NextLine(LineConstraint constraint)
        {
            LineState state = default;
            state.Breaker = this;
            state.Constraint = constraint;
            state.Segments = constraint.EffectiveSegments;
            state.SegmentIndex = 0;
            state.Floats = null;
            // The tab-break index is line-local, so it is cleared before any item is read.
            _lastTabBreakIndex = -1;
            state.Line = CreateLineBuilder(in state.Constraint, state.Segments[0]);

            // Captured before the loop because the line endings below overwrite _afterWrap for the
            // next call.
            bool startsAfterWrap = _afterWrap;
            bool modernFloatFitDrop = _ctx.Compatibility.ModernFloatFitDrop;
            // Both keep-word modes need no hyphenator and are mutually exclusive; keepCentredWords
            // takes priority when both flags would hold.
            bool keepCentredWords = _ctx.Compatibility.LegacyCentredHyphenKeepsWordWhole
                && _alignment == TextAlignment.Center
                && _hyphenator == null;
            bool keepEastAsianWords = !keepCentredWords
                && _ctx.Compatibility.EastAsianTypographyKeepsHyphenatedWordWhole
                && _hyphenator == null;
            state.MovedToNextSegment = false;

            var carried = _carry;
            if (carried != null)
            {
                _carry = null;
                double carriedWidth = MeasureItem(carried);
                // The carried item moves through later segments until one is wide enough or no
                // segment is left.
                while (!state.Line.Fits(carriedWidth) && TryAdvanceSegment(ref state))
                {
                    StartSegment(ref state);
                }
                // On a constrained, still empty line, the item goes back to _carry and the line is
                // skipped, so it is retried against the next constraint with _pos unchanged.
                if (!state.Line.Fits(carriedWidth) && state.Constraint.Constrained && !LineHasContent(ref state) && modernFloatFitDrop)
                {
                    _carry = carried;
                    return SkipLine(in state.Constraint);
                }
                PlaceItem(state.Line, carried);
                // A carried horizontal rule ends its line at once when a break is allowed before
                // the next item.
                if (carried is InlineObjectItem { Model: HorizontalRuleModel } && BreaksBefore(_pos, ref state))
                {
                    _consecutiveHyphenatedLines = 0;
                    _afterWrap = true;
                    return CompleteLine(state.Line.Finish(true, true), ref state);
                }
            }

            while (_pos < _items.Count)
            {
                switch (_items[_pos])
                {
                    case BreakItem breakItem:
                    {
                        // _pos is advanced first so that BreakIsParagraphFinal is true exactly
                        // when this break was the last item.
                        _pos++;
                        _consecutiveHyphenatedLines = 0;
                        state.Line.AddForcedBreak(breakItem.Properties);
                        _afterWrap = false;
                        // A break of the default kind justifies only under ExpandShiftReturn;
                        // other kinds follow ForcedBreakLineJustified.
                        bool justify = breakItem.Kind == default
                            ? _ctx.Compatibility.ExpandShiftReturn
                            : _ctx.Compatibility.ForcedBreakLineJustified;
                        return CompleteLine(state.Line.Finish(justify, false), ref state) with
                        {
                            ForcedBreakKind = breakItem.Kind,
                            BreakIsParagraphFinal = _pos >= _items.Count,
                            ClearFloats = breakItem.Clear,
                        };
                    }

                    case TabItem tab:
                    {
                        // The width of what follows the tab is measured only in a hanging indent;
                        // elsewhere the overflow test gets 0.
                        double followingWidth = state.Line.InHangingIndent ? WidthAfterTab(_pos, ref state) : 0d;
                        // The tab wraps only when the line already has content and more content
                        // follows. _pos is not advanced, so the tab starts the next line.
                        if (state.Line.HasContent
                            && HasContentAt(_pos + 1, ref state)
                            && state.Line.TabOverflows(_tabStops, _defaultTabStop, followingWidth))
                        {
                            state.Line.SetBreakStyle(tab.Style);
                            _consecutiveHyphenatedLines = 0;
                            _afterWrap = true;
                            return CompleteLine(state.Line.Finish(true, true), ref state);
                        }
                        _pos++;
                        state.Line.AddTab(_tabStops, _defaultTabStop, tab.Properties, tab.Metrics);
                        if (state.Line.HasPendingTab)
                        {
                            // _pos - 1 is the tab just consumed, which is the rewind point if its
                            // following text is later dropped.
                            _lastTabBreakIndex = _pos - 1;
                        }
                        break;
                    }

                    case PositionalTabItem positionalTab:
                    {
                        if (state.Line.HasContent)
                        {
                            var fit = state.Line.FitPositionalTab(positionalTab.Alignment, positionalTab.RelativeTo);
                            // A marginal fit wraps only when the tab would wrap text or push a
                            // word; a plain overflow always wraps.
                            if (fit == PositionalTabFit.Overflows
                                || (fit == PositionalTabFit.Marginal
                                    && (PositionalTabWrapsText(_pos, ref state) || PositionalTabPushesWord(_pos, ref state))))
                            {
                                state.Line.SetBreakStyle(positionalTab.Style);
                                _consecutiveHyphenatedLines = 0;
                                _afterWrap = true;
                                return CompleteLine(state.Line.Finish(true, true), ref state);
                            }
                        }
                        if (!state.Line.HasContent && _afterWrap)
                        {
                            state.Line.SetBreakStyle(positionalTab.Style);
                        }
                        _pos++;
                        state.Line.AddPositionalTab(
                            positionalTab.Alignment,
                            positionalTab.RelativeTo,
                            positionalTab.Leader,
                            positionalTab.Properties,
                            positionalTab.Metrics);
                        if (state.Line.HasPendingTab)
                        {
                            _lastTabBreakIndex = _pos - 1;
                        }
                        break;
                    }

                    case MarkerItem marker:
                        _pos++;
                        state.Line.AddMarker(marker.Marker);
                        break;

                    case NumberItem number:
                    {
                        _pos++;
                        // A centred number indents by half its width, any other by its full width;
                        // for a width of 20 the offsets are 10 and 20.
                        double offset = number.Alignment == NumberAlignment.Center ? number.Width / 2d : number.Width;
                        state.Line.Indent(offset);
                        break;
                    }

                    case InlineObjectItem or FloatingObjectItem:
                    {
                        var objectLine = PlaceObject(_items[_pos], ref state);
                        if (objectLine != null)
                        {
                            return objectLine;
                        }
                        break;
                    }

                    case TextItem text:
                    {
                        if (state.Line.HasPendingTab)
                        {
                            // Text after a pending tab is measured as a whole word, or as a single
                            // space item, and appended at once if the tab can still take it.
                            double pendingWidth;
                            int pendingEnd;
                            if (!text.IsSpace)
                            {
                                (pendingWidth, pendingEnd) = MeasureWord(_pos);
                            }
                            else
                            {
                                pendingWidth = text.Width;
                                pendingEnd = _pos + 1;
                            }
                            if (!state.Line.PendingTabOverflows(pendingWidth))
                            {
                                AppendItems(state.Line, _pos, pendingEnd);
                                _pos = pendingEnd;
                                break;
                            }
                            // When the tab sits at the line end and the rest would be clipped, the
                            // tab is discarded and _pos rewinds to it, so the tab and its text
                            // start the next line.
                            if (modernFloatFitDrop
                                && _lastTabBreakIndex >= 0
                                && state.Line.PendingTabAtEnd
                                && state.Line.PendingTabClips(MeasureRest(_pos)))
                            {
                                state.Line.DiscardPendingTab();
                                _pos = _lastTabBreakIndex;
                                _consecutiveHyphenatedLines = 0;
                                _afterWrap = true;
                                return CompleteLine(state.Line.Finish(true, true), ref state);
                            }
                            // Otherwise the pending tab is fixed in place and the text goes
                            // through normal word fitting below.
                            state.Line.ResolvePendingTab();
                        }

                        if (text.IsSpace)
                        {
                            // A leading space survives only on a line that does not follow a wrap
                            // and has not moved to another segment.
                            bool keepLeadingSpace = !startsAfterWrap && !state.MovedToNextSegment;
                            if (state.Line.HasContent || keepLeadingSpace)
                            {
                                if (state.Line.Fits(EffectiveWidth(state.Line, _pos, _pos + 1, text.Width)))
                                {
                                    PlaceItem(state.Line, text);
                                }
                                else if (state.Line.HasContent && BreaksBefore(_pos + 1, ref state))
                                {
                                    _pos++;
                                    _consecutiveHyphenatedLines = 0;
                                    _afterWrap = true;
                                    return CompleteLine(state.Line.Finish(true, true), ref state);
                                }
                            }
                            // A space that neither fits nor ends the line is consumed without
                            // being placed.
                            _pos++;
                            break;
                        }

                        var (wordWidth, wordEnd) = MeasureWord(_pos);
                        if (keepCentredWords || keepEastAsianWords)
                        {
                            var (wholeWidth, wholeEnd) = MeasureWholeWord(_pos, keepEastAsianWords);
                            // The whole word replaces the breakable word only if it is longer and
                            // fits within a 0.01 tolerance.
                            if (wholeEnd > wordEnd && wholeWidth <= state.Line.AvailableWidth + 0.01)
                            {
                                wordWidth = wholeWidth;
                                wordEnd = wholeEnd;
                            }
                        }
                        int wordLength = wordEnd - _pos;
                        bool fits = state.Line.TryFitWord(
                            EffectiveWidth(state.Line, _pos, wordEnd, wordWidth),
                            IsJustifiable(_pos, wordEnd));

                        // An optional observer receives each pending justification decision with
                        // the line and candidate text; the decision is cleared after reporting so
                        // it is sent once.
                        var observer = JustifyFitProbe.Observer;
                        if (observer != null && state.Line.PendingJustifyDecision is { } decision)
                        {
                            observer(decision with
                            {
                                LineText = state.Line.LineText(),
                                CandidateText = TextOf(_pos, wordEnd),
                            });
                            state.Line.PendingJustifyDecision = null;
                        }

                        if (fits || CanOverhang(_pos, wordEnd))
                        {
                            AppendItems(state.Line, _pos, wordEnd);
                            _pos = wordEnd;
                            break;
                        }

                        if (TryHyphenate(state.Line, _pos, wordEnd))
                        {
                            _consecutiveHyphenatedLines++;
                            _afterWrap = true;
                            return CompleteLine(state.Line.Finish(true, true), ref state);
                        }

                        // Moving to the next segment of the same line is not allowed while a tab
                        // is pending.
                        if (!state.Line.HasPendingTab && TryAdvanceSegment(ref state))
                        {
                            StartSegment(ref state);
                            break;
                        }

                        if (LineHasContent(ref state))
                        {
                            // The split applies only to a word of a single item with no preset
                            // hyphen position, on a line that has content and with a hyphenator.
                            // The head is placed now and the item is overwritten with its tail.
                            // _pos stays put, so the tail opens the next line, and the original is
                            // saved in _itemEdits.
                            if (wordLength == 1
                                && state.Line.HasContent
                                && _hyphenator != null
                                && !text.HyphenAt.HasValue
                                && TrySplitAtHyphen(state.Line, text, out var head, out var headWidth, out var tail, out var tailWidth))
                            {
                                state.Line.AddText(
                                    head,
                                    headWidth,
                                    text.Properties,
                                    text.Metrics,
                                    text.Font,
                                    text.FontSize,
                                    null,
                                    null,
                                    text.BidiLevel,
                                    text.IsRightToLeft,
                                    text.IsComplexScript,
                                    false);
                                _itemEdits.Add((_pos, text));
                                _items[_pos] = text with
                                {
                                    Text = tail,
                                    Width = tailWidth,
                                    IsHyphenTail = true,
                                    CanHyphenate = false,
                                };
                                _consecutiveHyphenatedLines++;
                                _afterWrap = true;
                                return CompleteLine(state.Line.Finish(true, true), ref state);
                            }

                            // The word must fit the width left after the hanging tab stop. With
                            // 300 available and a stop at 36 the limit is 264, so an unconstrained
                            // 280-wide word outside a hanging indent falls through to
                            // BreakOverlongWord.
                            double limit = state.Line.AvailableWidth - state.Constraint.HangingTabStop.GetValueOrDefault();
                            if (state.Constraint.Constrained || wordWidth <= limit + 0.01 || state.Line.InHangingIndent)
                            {
                                _consecutiveHyphenatedLines = 0;
                                _afterWrap = true;
                                return CompleteLine(state.Line.Finish(true, true), ref state);
                            }
                        }
                        else if (state.Constraint.Constrained && modernFloatFitDrop)
                        {
                            // An empty constrained line is skipped without consuming anything, so
                            // the word is retried on the next constraint.
                            return SkipLine(in state.Constraint);
                        }

                        // The word is forced apart; if that consumed the last item, the paragraph
                        // is marked done here, because the end-of-items path below will not run.
                        if (BreakOverlongWord(state.Line, _pos, wordEnd))
                        {
                            _consecutiveHyphenatedLines = 0;
                            _afterWrap = true;
                            if (_pos >= _items.Count)
                            {
                                _done = true;
                            }
                            return CompleteLine(state.Line.Finish(true, true), ref state);
                        }

                        _consecutiveHyphenatedLines = 0;
                        _afterWrap = true;
                        return CompleteLine(state.Line.Finish(true, true), ref state);
                    }
                }
            }

            // Reached only when every item has been placed on this line, which then carries the
            // paragraph mark and is finished without justification.
            _done = true;
            _consecutiveHyphenatedLines = 0;
            // The paragraph mark is added only when this line collected no floats.
            if (state.Floats == null || state.Floats.Count <= 0)
            {
                state.Line.AddParagraphMark();
            }
            return CompleteLine(state.Line.Finish(false, false), ref state);
        }

        /// <summary>
        /// The hanging tab stop is converted into an offset from the segment start. With constraint
        /// X 72, stop 36 and segment X 72 the offset is 36; with segment X 120 it is -12 and is
        /// dropped as null.
        /// </summary>
        private LineBuilder CreateLineBuilder(in LineConstraint constraint, LineSegment segment)
        {
            double? hangingTab = null;
            if (constraint.HangingTabStop is { } tabStop)
            {
                double offset = constraint.X + tabStop - segment.X;
                hangingTab = offset > 0.01 ? offset : null;
            }
            return new LineBuilder(
                segment.X,
                segment.Width,
                _alignment,
                _markMetrics,
                _markStyle,
                _markFont,
                _ctx,
                hangingTab,
                constraint.MarginX,
                constraint.MarginWidth,
                _barTabPositions,
                _bidi,
                _hangPunctuation || _hangTrailingPunctuation,
                _hangTrailingPunctuation,
                _verticalAlignment,
                constraint.Constrained);
        }

        /// <summary>
        /// A line counts as visible if any collection has entries, so leader fills or tab
        /// decorations alone are enough.
        /// </summary>
        private static bool HasVisibleContent(LineLayout line) =>
            line.Runs.Count > 0
            || line.Images.Count > 0
            || line.TextBoxes.Count > 0
            || line.Shapes.Count > 0
            || line.MathZones.Count > 0
            || line.Floats.Count > 0
            || line.LeaderFills.Count > 0
            || line.TabDecorations.Count > 0;
    }
}
