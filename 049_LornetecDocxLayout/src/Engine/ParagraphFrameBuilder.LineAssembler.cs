/*
 * Assembles one line of paragraph layout. Text runs, images, text boxes and shapes are appended at
 * a horizontal cursor that starts at the line's left edge. As content is added, the assembler
 * tracks leading, trailing and justifiable whitespace and folds font metrics into separate line,
 * visible-text and label accumulators. Fit queries compare the cursor plus a candidate advance
 * against the right edge, and may allow extra room by shrinking justified whitespace or hanging
 * punctuation. Metric setters replace the line metrics only while nothing has been placed, so
 * start metrics must be set before content is added.
 */
using Lornetec.Docx.Layout.Model;
using Lornetec.Docx.Layout.Text;
using Lornetec.Docx.Layout.Fonts;


using Lornetec.Docx.Layout.Engine.MathLayout;
namespace Lornetec.Docx.Layout.Engine;
internal static partial class ParagraphFrameBuilder
{
    internal sealed partial class ParagraphLineBreaker
    {
        private enum BreakAtom
        {
            ZeroAdvance,
            Whitespace,
            InlineContent,
            TabStop,
            HardBreak,
        }
    }

    private sealed partial class LineAssembler
    {
        /// <summary>
        /// Ordered line content. The text, image, text box and shape items, plus any tab and leader
        /// items a pending tab recorded, are stored here in cursor order.
        /// </summary>
        private readonly List<LineItem>
        items;
        /// <summary>
        /// Index in items of the most recent text item, or -1 while the line holds no text.
        /// </summary>
        private int lastTextIndex;
        /// <summary>
        /// Set when the previous text run was isolated, so that the next run is neither merged into
        /// it nor kerned against it.
        /// </summary>
        private bool previousRunIsolated;
        private readonly TextAlignment alignment;
        private readonly bool isFirstLine;
        private readonly bool hangsPunctuation;
        private readonly bool isLastLine;
        private readonly RunProperties defaultStyle;
        private readonly ResolvedFont defaultFont;
        private readonly LayoutContext context;
        private readonly double? heightOverride;
        private readonly double? minimumHeight;
        private readonly double? gridPitch;
        private readonly bool usesCharacterGrid;
        /// <summary>
        /// When set, replaces the right edge as the limit used by Fits.
        /// </summary>
        private double? breakLimitOverride;
        private readonly IReadOnlyList<double>
        barStops;
        private readonly FontMetrics defaultMetrics;
        private FontMetrics paragraphMarkMetrics;
        private double cursorX;
        /// <summary>
        /// Width of the whitespace runs added since the last non-whitespace run. Any non-whitespace
        /// run resets it to 0.
        /// </summary>
        private double trailingWhitespace;
        /// <summary>
        /// Whitespace width that justification may stretch or shrink. It counts only whitespace
        /// that follows content.
        /// </summary>
        private double justifiableWhitespace;
        /// <summary>
        /// Whitespace width added before any content, which is kept apart from justifiable
        /// whitespace.
        /// </summary>
        private double leadingWhitespace;
        private int leadingWhitespaceChars;
        private bool hasContent;
        private bool justificationSuppressed;
        private double contentStartX;
        private FontMetrics lineMetrics;
        private FontMetrics visibleMetrics;
        private bool hasVisibleText;
        private bool hasBodyText;
        private FontMetrics labelMetrics;
        private bool hasLabel;
        private double extraContentHeight;
        private bool hasInlineObject;
        private double objectAscent;
        private double objectDescent;
        private readonly VerticalTextAlignment verticalAlignment;
        private double maxTextAscent;
        private List<(double
        Height, double Y, double Descent)>? inlineObjects;
        private PendingTab? pendingTab;
        private readonly double
        x;
        private readonly double width;
        internal JustifyFitDecision? LastFitDecision;
        private bool hasExplicitStartMetrics;
        private bool finished;
        /// <summary>
        /// Fraction of the justifiable whitespace that may be given up to squeeze extra content
        /// onto a justified line.
        /// </summary>
        private double ShrinkLimit()
        =>
        context.Compatibility.JustificationShrinkLimit;
        public
        LineAssembler(double x, double width, TextAlignment alignment,
        FontMetrics defaultMetrics, RunProperties defaultStyle, ResolvedFont defaultFont,
        LayoutContext context, double? heightOverride = null, double? minimumHeight = null, double?
        gridPitch = null, IReadOnlyList<double>? barStops = null, bool isFirstLine =
        false, bool hangsPunctuation = false, bool isLastLine = false, VerticalTextAlignment
        verticalAlignment = VerticalTextAlignment.Auto, bool usesCharacterGrid = false)
        {
            // lastTextIndex starts at -1 to mark "no text yet", which the metric setters use to
            // detect the start of the line.
            items = new();
            lastTextIndex = -1;
            this.x = x;
            this.verticalAlignment = verticalAlignment;
            this.width = width;
            this.usesCharacterGrid = usesCharacterGrid;
            this.alignment = alignment; this.isFirstLine = isFirstLine; this.hangsPunctuation = hangsPunctuation; this.isLastLine
            = isLastLine; this.defaultStyle = defaultStyle; this.defaultFont = defaultFont; this.context = context;
            // A null barStops becomes an empty list, so the rest of the class never has to check
            // for null.
            this.heightOverride = heightOverride; this.minimumHeight = minimumHeight; this.gridPitch = gridPitch; this.barStops
            = barStops ?? Array.Empty<double>(); cursorX = x;
            contentStartX = x; this.defaultMetrics = defaultMetrics; lineMetrics = default;
        }

        public double
        X => x; public double MeasureWidth() => width;
        public double CurrentX() => cursorX;
        /// <summary>
        /// Right end of the placed content with trailing whitespace left out.
        /// </summary>
        public double ContentEndX()
        => cursorX - trailingWhitespace; public bool
        HasItems() => lastTextIndex >= 0 || cursorX > X;
        /// <summary>
        /// Label-only text does not count as visible content. Body text, inline objects or extra
        /// content height do.
        /// </summary>
        public bool HasVisibleContent() => hasBodyText || hasInlineObject ||
        extraContentHeight > 0; public bool PendingTabOverflows(double advance)
        {
            // For a right-aligned tab, the content is pushed left by its full overshoot; for a
            // center tab, by half. Example: tab at 100, cursor 90, advance 20 gives an overshoot
            // of 10, so the start is 90 for right and 95 for center. With StartX 95, only the
            // right tab overflows.
            if (pendingTab is not {} tab) return false; double overshoot =
            cursorX + advance - tab.TabPosition(); if
            (overshoot <= 0) return false; double start = tab.Alignment() ==
            TabAlignment.Center ? tab.TabPosition() - overshoot / 2d :
            tab.TabPosition() - overshoot; return start < tab.StartX() - 0.01;
        }
        public void ResolvePendingTab() => ApplyPendingTab(true);

        /// <summary>
        /// True when the pending tab has no items placed after it yet.
        /// </summary>
        public bool PendingTabIsLast()
        =>
        pendingTab is { } tab && tab.FirstItemIndex()
        >= items.Count; public bool RightTabOverflows(double advance)
        { if (pendingTab is not { } tab || tab.Alignment() !=
        TabAlignment.Right) return false; if
        (tab.IsClamped()) return false; if (tab.StartX() <= X +
        0.01) return false; if (tab.TabPosition() - advance < X - 0.01) return
        false; return tab.StartX() + advance > X + MeasureWidth() + 0.01;
        }
        public void
        DropPendingTab()
        {
            // Removes the tab and leader items, restores the cursor to where the tab began, and
            // keeps the tab's justification suppression. Indexes are removed from highest to
            // lowest so that the first removal does not shift the second.
            if (pendingTab is not { } tab) return; justificationSuppressed = tab.SuppressesJustification();
            List<int> indexes = new(2); if (tab.TabItemIndex() >= 0)
            indexes.Add(tab.TabItemIndex()); if (tab.LeaderItemIndex() >= 0) indexes.Add(tab.LeaderItemIndex());
            indexes.Sort(); for (int index = indexes.Count - 1; index >= 0; index--)
            items.RemoveAt(indexes[index]); cursorX = tab.StartX(); pendingTab = null;
        }

        /// <summary>
        /// A tolerance of 0.01 absorbs floating-point drift in accumulated advances.
        /// </summary>
        public bool Fits(double advance) =>
        cursorX + advance <= BreakLimit() + 0.01;
        private double BreakLimit() => breakLimitOverride ?? X + MeasureWidth();
        public
        bool FitsWithJustification(double advance, double hangWidth = 0)
        {
            // The outcome is recorded as LastFitDecision only while a probe observer is attached;
            // otherwise only the boolean is computed.
            if
            (JustifyFitProbe.Observer is null)
            {
                return
                EvaluateFit(advance, hangWidth, out _);
            }
            bool fits = EvaluateFit(advance, hangWidth, out JustifyFitOutcome outcome);
            LastFitDecision = DescribeFit(outcome, advance, hangWidth);
            return fits;
        }
        private JustifyFitDecision DescribeFit(JustifyFitOutcome outcome,
        double advance, double hangWidth)
        {
            // The overflow here is measured against the right edge, ignoring any break-limit
            // override, with the hang subtracted only when punctuation hanging is on.
            double hang = hangsPunctuation ? hangWidth : 0; return new
            JustifyFitDecision(outcome, cursorX + advance - hang - (X +
            MeasureWidth()), justifiableWhitespace, MeasureWidth() -
            ReservedWidth(), Math.Max(0, justifiableWhitespace - trailingWhitespace),
            ShrinkLimit(), "", "") { NaturalLineWidth = cursorX - X,
            CandidateWidth = advance, ExactJustifiableWs = justifiableWhitespace,
            ExactTrailingWs = trailingWhitespace, MeasureWidth = MeasureWidth(),
            HangWidth = hangWidth };
        }
        internal string CollectText()
        =>
        string.Concat(from text in items.OfType<TextItem>()
        select text.Run.Text);
        private
        bool EvaluateFit(double advance, double hangWidth, out JustifyFitOutcome outcome)
        {
            // The hang is subtracted only when hanging is enabled. needsHang marks the case where
            // the content fits only because the punctuation hangs past the edge.
            double hang = hangsPunctuation ? hangWidth : 0; bool fitsWithHang = Fits(advance - hang); bool
            needsHang = fitsWithHang && hang > .01 && !Fits(advance);
            if (fitsWithHang && !needsHang)
            {
                outcome = JustifyFitOutcome.FitsOutright; return true;
            }
            // At this point, a true fitsWithHang means hanging was needed, yet the result still
            // reports FitsOutright for lines that are not justified.
            if (alignment != TextAlignment.Justify || justificationSuppressed)
            {
                outcome = fitsWithHang ? JustifyFitOutcome.FitsOutright :
                JustifyFitOutcome.NotJustifyEligible; return fitsWithHang;
            }
            // With no stretchable whitespace, nothing can be compressed, so the result is the
            // plain fit.
            if (justifiableWhitespace <= .01)
            {
                outcome = fitsWithHang ? JustifyFitOutcome.FitsOutright :
                JustifyFitOutcome.WrappedNoWhitespace; return fitsWithHang;
            }
            // Under this compatibility option, any content that ends within the measure scaled by
            // a fixed factor is kept, before any shrink test.
            if
            (context.Compatibility.FitToExpandedWidthJustification
            && cursorX + advance - hang <= X + MeasureWidth() *
            1.0390277777777779 + .01)
            {
                outcome = JustifyFitOutcome.KeptWpJustification;
                return true;
            }
            // shrinkCap is the most whitespace that may be removed. interiorSpace excludes
            // trailing whitespace, which justification does not distribute into.
            double overflow = cursorX + advance - hang - (X + MeasureWidth()); double justifiable
            = justifiableWhitespace; double shrinkCap = ShrinkLimit() * justifiable; double available =
            MeasureWidth() - ReservedWidth(); double interiorSpace = Math.Max(0, justifiableWhitespace
            - trailingWhitespace); if (fitsWithHang)
            {
                outcome = JustifyFitOutcome.KeptByHangingPunctuation;
                return true;
            }
            if (overflow > shrinkCap + .01)
            {
                outcome =
                JustifyFitOutcome.WrappedByCap; return false;
            }
            // Kept when twice the overflow times the interior space is less than the available
            // width times the justifiable space. Example: overflow 2, interior 10, available 400,
            // justifiable 12 gives 40 < 4800, so the content is kept.
            bool fitsByShrink = 2 * overflow * interiorSpace < available * justifiable; outcome = fitsByShrink ?
            JustifyFitOutcome.KeptByCompression :
            JustifyFitOutcome.WrappedByComparison; return fitsByShrink;
        }
        public
        bool FitsWithin(double advance, out bool fitsNaturally, out double penalty)
        {
            // The penalty doubles an overflow but counts slack as is. Example: with a limit of
            // 300, ending at 305 gives 10, and ending at 290 also gives 10.
            double end
            = cursorX + advance; double limit = X + MeasureWidth(); double overflow = end
            - limit; fitsNaturally = overflow <= .01; penalty = overflow > 0 ? 2 * overflow : -overflow; if (fitsNaturally) return
            true; if (alignment != TextAlignment.Justify ||
            justificationSuppressed) return false; double shrinkCap = ShrinkLimit() *
            justifiableWhitespace; if (shrinkCap <= .01) return false; return overflow <=
            shrinkCap + .01;
        }
        public void ApplyEmptyRunMetrics(FontMetrics?
        metrics)
        {
            // The line counts as started only once text, extra height or an inline object exists.
            // Before that, the metrics replace the line metrics instead of combining with them.
            bool isLineStart = lastTextIndex < 0 && extraContentHeight <= 0 && !hasInlineObject;
            // A null at line start falls back to the defaults. A null after mixed content changes
            // nothing, and when only label text is present it widens the visible metrics.
            if (!metrics.HasValue) { if (isLineStart) lineMetrics = defaultMetrics; else if
            (HasOnlyLabelText()) visibleMetrics = Combine(visibleMetrics,
            defaultMetrics); return;
            } FontMetrics value = metrics.GetValueOrDefault(); if (isLineStart)
            lineMetrics = value; else if (HasOnlyLabelText()) visibleMetrics =
            Combine(visibleMetrics, value); else lineMetrics =
            Combine(lineMetrics, value);
        }

        public void ApplyDefaultMetrics()
        {
            // Explicit start metrics from SetStartMetrics are not overwritten by the defaults.
            if (lastTextIndex < 0 && extraContentHeight <= 0 && !hasInlineObject && !hasExplicitStartMetrics)
            {
                lineMetrics = defaultMetrics; return;
            } if (HasOnlyLabelText()) visibleMetrics = Combine(visibleMetrics,
            defaultMetrics);
        }
        private bool
        HasOnlyLabelText()
        =>
        hasVisibleText && !hasBodyText && extraContentHeight <= 0 && !hasInlineObject;
        public void SetStartMetrics(FontMetrics? metrics)
        {
            // Ignored once content exists. hasExplicitStartMetrics records whether real metrics,
            // rather than the defaults, were given.
            if
            (lastTextIndex < 0 && extraContentHeight <= 0 && !hasInlineObject) { lineMetrics = metrics
            ?? defaultMetrics; hasExplicitStartMetrics = metrics.HasValue; }
        }
        private static FontMetrics Combine(FontMetrics first, FontMetrics second) =>
        first.CombineLine(second);
        public void AddText(string text, double advance,
        RunProperties style, FontMetrics metrics, ResolvedFont font, double nominalFontSize, int?
        footnoteId = null, int? noteIndex = null, byte level = 0, bool hasRevision = false, bool isLabel =
        false, bool isolated = false)
        {
            bool isWhitespace = TextTokenizer.IsWhitespace(text);
            // Label metrics are kept apart from line metrics. Whitespace affects line metrics but
            // not visible metrics or maxTextAscent.
            if (isLabel)
            {
                labelMetrics = Combine(labelMetrics, metrics);
                hasLabel = true; if (!isWhitespace) hasVisibleText = true;
            }
            else
            {
                lineMetrics = Combine(lineMetrics, metrics); if (!isWhitespace)
                { visibleMetrics = Combine(visibleMetrics, metrics); maxTextAscent =
                Math.Max(maxTextAscent, metrics.Ascent); hasVisibleText = true; hasBodyText
                = true; }
            }
            // A run merges into the previous one only if neither involves a footnote or isolation,
            // and style, level and typeface object match. The previous run must also end exactly
            // at the cursor, so runs separated by a tab or object stay distinct.
            if (footnoteId is null && !isolated && !previousRunIsolated && LastRun is { FootnoteId:
            null } last && last.Style == style && last.Level == level && ReferenceEquals(last.Font.Typeface,
            font.Typeface) && Math.Abs(last.X + last.Width - cursorX) <
            0.01)
            {
                // With kerning enabled, the merged string is re-measured, and the advance becomes
                // the width growth. The cursor therefore moves by the kerned width rather than the
                // summed one.
                string merged = last.Text + text; double mergedWidth
                = last.Width + advance; if (style.KerningEnabled) { mergedWidth = context.MeasureText(merged, style, last.Font, level);
                advance = mergedWidth - last.Width; } items[lastTextIndex] = new
                TextItem(last with { Text = merged, Width = mergedWidth, HasRevision = last.HasRevision
                | hasRevision });
            }
            else
            {
                double kerningAdjustment;
                if
                (footnoteId is null && style.KerningEnabled && !isolated && !previousRunIsolated && LastRun
                is { FootnoteId: null } previous && previous.Style.KerningEnabled && previous.Level == level &&
                ReferenceEquals(previous.Font.Typeface, font.Typeface) && Math.Abs(previous.X + previous.Width - cursorX)
                < 0.01 && CanKernAcross(previous.Style, style, context.Compatibility))
                {
                    // The kerning across the boundary is the measured width of both texts in the
                    // previous style, minus the two separate widths. A shift larger than 0.01
                    // moves the new run's start.
                    kerningAdjustment
                    = context.MeasureText(previous.Text + text, previous.Style, previous.Font, level) - previous.Width - advance
                    ;
                }
                else { kerningAdjustment = 0; } double shift = kerningAdjustment; if (Math.Abs(shift) > .01)
                { cursorX += shift; } lastTextIndex = items.Count;
                items.Add(new TextItem(new RunLayout(text, cursorX, advance, style, font, footnoteId,
                noteIndex) { NominalFontSize = nominalFontSize, Level = level, HasRevision = hasRevision }));
            }
            // Whitespace after content becomes justifiable. Whitespace before content is tallied
            // as leading width and character count. Non-whitespace runs contribute their own
            // interior gaps.
            previousRunIsolated = isolated; trailingWhitespace = isWhitespace ? trailingWhitespace + advance : 0; if (!isWhitespace)
            { AddJustifiableWhitespace(text, style, font, level); hasContent = true; } else if
            (hasContent) justifiableWhitespace += advance; else { leadingWhitespace += advance; leadingWhitespaceChars
            += CharCountForJustification(text); } cursorX += advance;
        }
        private void
        AddJustifiableWhitespace(string text, RunProperties style, ResolvedFont font, byte level)
        {
            // Scans for runs of expandable whitespace and measures each one. A run counts only
            // once content precedes it, either earlier on the line or earlier in this text.
            // Example: with no prior content, "  ab cd" counts only the space between "ab" and
            // "cd".
            bool afterContent = hasContent; int index = 0;
            while (index < text.Length)
            {
                if (!LayoutWhitespace.IsExpandable(text[index]))
                {
                    afterContent = true; index++; continue;
                }
                int start = index;
                while (index < text.Length && LayoutWhitespace.IsExpandable(text[index]))
                    index++;
                if (afterContent) justifiableWhitespace += context.MeasureText(text.Substring(start, index - start
                ), style, font, level);
            }
        }
        internal static bool CanKernAcross(RunProperties first, RunProperties second, LayoutCompatibility compatibility)
        {
            // Identical styles can always kern. Otherwise the kerning signatures are compared,
            // with decorations ignored when the compatibility flag says so.
            if (first == second) return true;
            bool decorationsNeutral = compatibility.DecorationsNeutralForBoundaryKerning;
            return KerningSignature(first, decorationsNeutral) == KerningSignature(second, decorationsNeutral);
        }
        internal (string Text, double Width, RunProperties Style,
        ResolvedFont Font, byte Level)? TrailingRun()
        {
            // Returns the last run only if it has no footnote and ends at the cursor, so the
            // caller can rework text that touches the current position.
            return LastRun is { FootnoteId: null } last && Math.Abs(last.X + last.Width - cursorX) < .01 ? (last.Text, last.Width, last.Style, last.Font, last.Level) : null;
        }
        /// <summary>
        /// Moves only the cursor; placed items keep their positions.
        /// </summary>
        public void Retreat(double advance) => cursorX -= advance;
        public void AddImage(ImageRunModel image)
        {
            (double advance, double height) = InlineObjectFootprint.Of(image, context);
            items.Add(new ImageItem(new ImageLayout(image, cursorX, advance, height)));
            // Numbering-label images take horizontal space but add no height or inline-object
            // state.
            if (!image.IsNumberingLabel)
            {
                // The vertical extent includes the top and bottom effect extents around the image.
                double extent = height + image.EffectExtentTopPoints +
                image.EffectExtentBottomPoints;
                double descent = 0;
                // An image in an insertion revision that is not also deleted gets a descent. The
                // descent comes from its run metrics with the vertical offset zeroed, or from the
                // defaults when the compatibility option or the style is absent.
                if (image.Revision is { Inserted: true, Deleted: false })
                {
                    FontMetrics metrics = context.Compatibility.InsertedImageTakesRunMetrics && image.Style is { } style
                    ? ResolveRunMetrics(style with { VerticalPositionPoints = 0 }, context)
                    : defaultMetrics;
                    descent = metrics.Descent;
                }
                RegisterInlineObject(extent, image.Style, descent);
            }
            NoteObjectStyle(image.Style); cursorX += advance;
        }
        public void AddTextBox(InlineTextBoxModel
        textBox)
        {
            (double advance, double height) = InlineObjectFootprint.Of(textBox, context);
            items.Add(new TextBoxItem(new TextBoxLayout(textBox, cursorX, advance, height) { ContentHeight = InlineObjectFootprint.ContentHeight(textBox, context) }));
            RegisterInlineObject(height, textBox.Style); NoteObjectStyle(textBox.Style); cursorX += advance;
        }
        public
        void AddShape(InlineShapeModel shape)
        {
            (double advance, double height) = InlineObjectFootprint.Of(shape, context);
            items.Add(new ShapeItem(new ShapeLayout(shape, cursorX, advance, height))); RegisterInlineObject(height, shape.Style); NoteObjectStyle(shape.Style); cursorX
            += advance;
        }
        private void
        RegisterInlineObject(double height, RunProperties? style, double descent = 0)
        {
            // A vertical offset raises or lowers the object. Example: height 20 with offset -5
            // gives an ascent of 15 and a descent of 5.
            hasInlineObject = true; hasContent = true; double offset = style?.VerticalPositionPoints ?? 0;
            objectAscent = Math.Max(objectAscent, Math.Max(0,
            height + offset)); objectDescent = Math.Max(objectDescent, Math.Max(descent, -offset)); (inlineObjects ??= new()).Add((height, offset, descent));
        }
        /// <summary>
        /// True only for baseline, top or bottom alignment on a line that has both inline objects
        /// and body text.
        /// </summary>
        private bool AlignsTextAgainstObjects()
        =>
        verticalAlignment is (VerticalTextAlignment.Baseline or
        VerticalTextAlignment.Top or VerticalTextAlignment.Bottom) and
        not VerticalTextAlignment.Auto && hasInlineObject && hasBodyText;
    }
}
