/*
 * Builds the flat list of break items that the paragraph line breaker works over, and supplies the
 * word-splitting and math-centering decisions it needs. BuildInlineItems turns each paragraph
 * inline, in order, into a run, tab, break, inline object or math item. It then runs three passes
 * in a fixed order: soft hyphen markers become flags on the following run, break opportunities are
 * marked, and the two-letter hyphen policy is applied. TryHyphenationBreak measures the hyphenated
 * prefixes of one word against a LineAccumulator and keeps the one leaving the least remainder. It
 * relies on the shared counter of consecutive hyphenated lines and on IsAllCaps.
 */
using Lornetec.Docx.Layout.Fonts;
using Lornetec.Docx.Layout.Model;
using Lornetec.Docx.Layout.Text;
using Lornetec.Docx.Layout.Parsing;
using Lornetec.Docx.Layout.Engine.MathLayout;
using System.Text;

namespace Lornetec.Docx.Layout.Engine;

internal static partial class ParagraphFrameBuilder
{
    /// <summary>
    /// Splits paragraph content into break items, marks break opportunities and chooses
    /// hyphenation points for line breaking.
    /// </summary>
    internal sealed partial class ParagraphLineBreaker
    {
        /// <summary>
        /// Try splitting a word at a hyphenation point that fits in the remaining space.
        /// Returns the prefix (with hyphen) that fits and the suffix to carry to the next line.
        /// </summary>
        private bool TryHyphenationBreak(LineAccumulator lineAcc, RunItem split,
            out string prefix, out double prefixW, out string suffix, out double suffixW)
        {
            // The outputs are set first so that every false return still leaves defined, empty
            // values.
            prefix = string.Empty; prefixW = 0;
            suffix = string.Empty; suffixW = 0;

            // A limit of zero disables this check; otherwise, with a limit of 2 and a counter
            // already at 2, no further split is tried.
            if (_hyphenation.ConsecutiveHyphenLimit > 0 && _consecutiveHyphenatedLines >= _hyphenation.ConsecutiveHyphenLimit)
                return false;

            var props = split.StyleProps();
            var wordText = split.WordText();

            if (_hyphenation.DoNotHyphenateCaps && IsAllCaps(wordText, props))
                return false;
            // The split is refused when the space left on the line, less any trailing glyph, lies
            // within the hyphenation zone.
            if (lineAcc.RemainingWidth() - lineAcc.CurrentTrailingGlyphWidth() <= _hyphenation.HyphenationZone)
                return false;

            // The returned points are used as character offsets into wordText, so each one splits
            // the word into a prefix and a suffix; an empty list means the word cannot be split.
            var points = _hyphenator.Hyphenate(wordText);
            if (points.Count == 0)
                return false;

            var resolvedFont = split.Font();

            // hasFit records whether any accepted candidate reported a full fit. The best
            // candidate is picked by remainder alone, and hasFit only decides whether a split is
            // returned at all.
            bool hasFit = false;
            int bestIdx = -1;
            double bestRemainder = double.PositiveInfinity;
            string bestPrefix = string.Empty;
            double bestPrefixW = 0;

            for (int p = 0; p < points.Count; p++)
            {
                // For the word "layout" with a point at 3, the candidate is "lay-", measured with
                // the run's style, font and bidi level.
                var candidate = wordText[..points[p]] + "-";
                double pw = _ctx.MeasureText(candidate, props, resolvedFont, split.BidiLevel());
                if (!lineAcc.WouldFit(pw, out var fits, out var remainder))
                    continue;
                hasFit = hasFit || fits;
                // The strict comparison keeps the earliest point when two candidates leave equal
                // remainders.
                if (remainder < bestRemainder)
                {
                    bestRemainder = remainder;
                    bestIdx = p;
                    bestPrefix = candidate;
                    bestPrefixW = pw;
                }
            }

            if (!hasFit || bestIdx < 0)
                return false;

            prefix = bestPrefix;
            prefixW = bestPrefixW;
            // The suffix carries no hyphen and is measured separately, because it starts the next
            // line.
            suffix = wordText[points[bestIdx]..];
            suffixW = _ctx.MeasureText(suffix, props, resolvedFont, split.BidiLevel());
            return true;
        }

        /// <summary>
        /// True when the run style sets Caps. Otherwise it is true only if the word has at least
        /// one letter and every letter is uppercase, with digits and punctuation ignored: "ABC-12"
        /// gives true, while "123" and "" give false. Enumerating runes counts a surrogate pair as
        /// one letter.
        /// </summary>
        internal static bool IsAllCaps(string word, RunProperties style)
        {
            if (style.Caps)
                return true;

            bool foundLetter = false;
            foreach (var rune in word.AsSpan().EnumerateRunes())
            {
                if (Rune.IsLetter(rune))
                {
                    foundLetter = true;
                    if (!Rune.IsUpper(rune))
                        return false;
                }
            }
            return foundLetter;
        }

        /// <summary>
        /// Detect a math-only paragraph that should be centered. Ignores hidden runs,
        /// whitespace-only runs, field markers and soft hyphens when looking for the single
        /// top-level <see cref="OMathParaModel"/>. Any other inline disqualifies the fallback.
        /// </summary>
        private static bool TryCenterMath(ParagraphModel paragraph, MathProperties props,
            out TextAlignment alignment)
        {
            // Start is the alignment reported whenever the method returns false.
            alignment = TextAlignment.Start;

            OMathParaModel? found = null;
            foreach (var inline in paragraph.Inlines)
            {
                // Only the first math paragraph is taken. A second one fails this test and reaches
                // the final return false.
                if (inline is OMathParaModel omp && found == null)
                {
                    found = omp;
                    continue;
                }
                // IsNullOrWhiteSpace also accepts null text, so a run with no text does not
                // disqualify the paragraph.
                if (inline is TextRun tr && (tr.Properties?.Vanish == true
                    || string.IsNullOrWhiteSpace(tr.Text)))
                    continue;
                if (inline is FieldStartModel or FieldEndModel or SoftHyphen)
                    continue;
                return false;
            }
            if (found == null)
                return false;

            // The math paragraph's own justification overrides the default. Any value other than
            // Left or Right maps to Center.
            alignment = (found.Justification ?? props.DefaultJustification) switch
            {
                MathJustification.Left => TextAlignment.Start,
                MathJustification.Right => TextAlignment.End,
                _ => TextAlignment.Center,
            };
            return true;
        }

        private static List<BreakItem> BuildInlineItems(ParagraphModel paragraph, LayoutContext layout)
        {
            var list = new List<BreakItem>();
            // Bidi levels are looked up per TextRun. When the result is null or a run is absent,
            // level 0 is used.
            var bidiRuns = ParagraphBidi.Resolve(paragraph);

            foreach (var inline in paragraph.Inlines)
            {
                switch (inline)
                {
                    case TextRun text:
                    {
                        // Hidden runs and runs with empty text produce no items at all.
                        if (text.Properties?.Vanish == true)
                            break;
                        if (text.Text == null || text.Text.Length == 0)
                            break;

                        var segProps = ResolveStyle(text.Properties);
                        var segFontSize = text.Properties?.FontSize
                            ?? paragraph.MarkRunProperties.FontSize;
                        // The position is taken before adding segments, so the label width below
                        // sums exactly this run's items.
                        var segIndex = list.Count;
                        var segBidi = bidiRuns != null && bidiRuns.TryGetValue(text, out var segLevel)
                            ? segLevel : (byte)0;
                        var segIsTracked = text.Revision != null;
                        // One run may produce several segments, each with its own shaping style
                        // and font. All of them share the run's bidi level, label, tracking and
                        // no-break-hyphen flags.
                        foreach (var seg in SplitTextSegments(segProps, text.Text, segFontSize))
                            AddSegment(list, seg.Text(), seg.ShapeStyle, seg.Font(), layout, segBidi,
                                text.IsNumberingLabel, segIsTracked, text.IsNoBreakHyphen);
                        // For a centered or right label whose segments measure 12 and 8, a
                        // NumberingLabelItem of width 20 is inserted ahead of them, so the breaker
                        // knows the label's extent before reaching its runs.
                        if (text.IsNumberingLabel && text.LabelAlignment != LabelAlignment.Left)
                        {
                            double labelW = 0;
                            for (int k = segIndex; k < list.Count; k++)
                                if (list[k] is RunItem r) labelW += r.Width();
                            list.Insert(segIndex, new NumberingLabelItem(text.LabelAlignment, labelW));
                        }
                        break;
                    }
                    case NoteReferenceModel noteRef:
                    {
                        var (noteProps, noteFont, noteMetrics) = ResolveOrdinalRun(noteRef.Properties, layout);
                        // A custom mark yields an empty, zero-width text; otherwise the number is
                        // formatted in the note's format.
                        var noteText = noteRef.CustomMark ? string.Empty
                            : OrdinalFormatter.FormatValue(noteRef.Format, noteRef.Number, layout.Diagnostics, noteRef.SourcePath);
                        // Footnotes carry their id and number on the run; for endnotes both are
                        // null.
                        list.Add(new RunItem(
                            noteText,
                            layout.MeasureText(noteText, noteProps, noteFont, 0),
                            noteProps,
                            noteMetrics,
                            false,
                            noteFont,
                            noteRef.Properties.FontSize,
                            false,
                            noteRef.IsEndnote ? null : noteRef.Id,
                            noteRef.IsEndnote ? null : noteRef.Number,
                            false,
                            0,
                            false,
                            false,
                            false,
                            false,
                            false,
                            null));
                        break;
                    }
                    case Break brk:
                    {
                        if (brk.RunProperties?.Vanish == true)
                            break;
                        // Metrics for the break are resolved only when the break carries run
                        // properties.
                        FontMetrics? breakM = brk.RunProperties is { } rp
                            ? ResolveOrdinalRun(rp, layout).Item3
                            : null;
                        list.Add(new LineBreakItem(brk.Kind, breakM, brk.Clear));
                        break;
                    }
                    case Tab tab:
                    {
                        if (tab.RunProperties is { } rp2)
                        {
                            var (tabProps, tabFont, tabM) = ResolveOrdinalRun(rp2, layout);
                            list.Add(new TabItem(tabProps, tabFont, tabM));
                        }
                        else
                        {
                            // A tab without run properties gets no style, font or metrics.
                            list.Add(new TabItem(null, null, null));
                        }
                        break;
                    }
                    case PositionalTab positionalTab:
                    {
                        if (positionalTab.RunProperties is { } rp3)
                        {
                            var tabProps = ResolveStyle(rp3);
                            list.Add(new PositionalTabItem(
                                positionalTab.RelativeTo,
                                positionalTab.Alignment,
                                positionalTab.Leader,
                                tabProps,
                                ResolveFont(tabProps, layout).Item1,
                                ResolveOrdinalRun(rp3, layout).Item3));
                        }
                        else
                        {
                            list.Add(new PositionalTabItem(
                                positionalTab.RelativeTo,
                                positionalTab.Alignment,
                                positionalTab.Leader,
                                null,
                                null,
                                null));
                        }
                        break;
                    }
                    case FloatingAnchor floating:
                        list.Add(new FloatingAnchorItem(floating.Object));
                        break;
                    case ImageRunModel image:
                    {
                        // Images, text boxes and shapes take their width from the first component
                        // of the computed footprint.
                        list.Add(new InlineObjectItem(image, InlineObjectFootprint.Of(image, layout).Item1));
                        break;
                    }
                    case InlineTextBoxModel box:
                    {
                        list.Add(new InlineObjectItem(box, InlineObjectFootprint.Of(box, layout).Item1));
                        break;
                    }
                    case InlineShapeModel shape:
                    {
                        list.Add(new InlineObjectItem(shape, InlineObjectFootprint.Of(shape, layout).Item1));
                        break;
                    }
                    case HorizontalRuleModel hr:
                    {
                        // A horizontal rule enters the line with zero width.
                        list.Add(new InlineObjectItem(hr, 0));
                        break;
                    }
                    case OMathModel math:
                    {
                        var mathSize = math.Style?.FontSize
                            ?? paragraph.MarkRunProperties.FontSize;
                        // Inline math is composed with the display flag false; equations in a math
                        // paragraph below pass true.
                        var mathFragment = CreateMathLayout(layout)
                            .ComposeZone(math.Children, mathSize, false);
                        list.Add(new MathItem(
                            mathFragment, mathFragment.Width, math.Style));
                        break;
                    }
                    case OMathParaModel ompara:
                    {
                        var paraSize = ompara.Style?.FontSize
                            ?? paragraph.MarkRunProperties.FontSize;
                        for (int k = 0; k < ompara.Equations.Count; k++)
                        {
                            // Equations after the first are preceded by a line break, so each one
                            // sits on its own line.
                            if (k > 0)
                                list.Add(new LineBreakItem(BreakKind.Line, null, BreakClear.None));
                            var eq = ompara.Equations[k];
                            var mathFragment = CreateMathLayout(layout)
                                .ComposeZone(eq.Children, paraSize, true);
                            list.Add(new MathItem(
                                mathFragment, mathFragment.Width, eq.Style));
                        }
                        break;
                    }
                    case SoftHyphen:
                        list.Add(new SoftHyphenItem());
                        break;
                }
            }

            // Soft hyphens must be removed before marking. Otherwise the marker, being a non-run
            // item, would reset the sequence and cause a break to be marked before the run that
            // follows it.
            ApplySoftHyphens(list);
            MarkBreakOpportunities(list, layout.Compatibility.UnicodeDashLineBreaks);
            ApplyTwoLetterHyphenPolicy(list, paragraph.Properties, layout);
            return list;
        }

        /// <summary>
        /// Removes soft hyphen markers and flags the non-space run that follows each one.
        /// </summary>
        private static void ApplySoftHyphens(List<BreakItem> items)
        {
            // Walking backwards keeps RemoveAt from shifting items that have not been visited yet.
            for (int i = items.Count - 1; i >= 0; i--)
            {
                if (items[i] is not SoftHyphenItem)
                    continue;
                // A soft hyphen followed by a space, by a non-run item or by nothing is simply
                // dropped.
                if (i + 1 < items.Count && items[i + 1] is RunItem next && !next.IsSpace())
                {
                    // The flag is set on a copy that replaces the list entry, rather than on the
                    // existing item.
                    var marked = next with { };
                    marked.SetAfterSoftHyphen(true);
                    items[i + 1] = marked;
                }
                items.RemoveAt(i);
            }
        }

        /// <summary>
        /// Marks a break opportunity before a run that starts a sequence of runs, or that follows
        /// a run across an East Asian boundary or after a breaking dash.
        /// </summary>
        private static void MarkBreakOpportunities(List<BreakItem> items, bool unicodeDashLineBreaks)
        {
            // previous is cleared by spaces and by non-run items, so the next run counts as the
            // start of a sequence and gets a break opportunity.
            RunItem? previous = null;
            for (int i = 0; i < items.Count; i++)
            {
                var run = items[i] as RunItem;
                if (run == null || run.IsSpace())
                {
                    previous = null;
                    continue;
                }

                // Inside a sequence, a break is marked only across an East Asian boundary or after
                // a breaking dash, and never before a no-break hyphen. A run that already has a
                // break before it is left as is.
                bool markBreak = previous != null
                    ? !run.BreakBefore() && !run.IsNoBreakHyphen()
                        && (IsEastAsianBoundary(previous.WordText(), run.WordText())
                            || EndsWithBreakingDash(previous, unicodeDashLineBreaks))
                    : !run.BreakBefore();
                if (markBreak)
                {
                    var marked = run with { };
                    marked.SetBreakBefore(true);
                    run = marked;
                    items[i] = marked;
                }
                // previous becomes the marked copy, so later checks see the current item.
                previous = run;
            }
        }
    }
}
