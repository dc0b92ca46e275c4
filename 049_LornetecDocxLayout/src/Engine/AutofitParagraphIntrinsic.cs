/*
 * Measures a paragraph's minimum and maximum content widths in one pass over its inlines. The
 * minimum is the widest unbreakable stretch plus the indent it starts at; the maximum is the
 * widest line between breaks, with tabs advanced to default tab stops. A numbering label at the
 * start moves the line start instead of counting as content. The local functions share the running
 * state, so where CommitWord and FinishLine are called decides which stretch or line a width
 * counts toward. The end indent is added to both results.
 */
namespace Lornetec.Docx.Layout.Engine;

using System;
using System.Collections.Generic;
using Lornetec.Docx.Layout;
using Lornetec.Docx.Layout.Engine.MathLayout;
using Lornetec.Docx.Layout.Model;
using Lornetec.Docx.Layout.Parsing;
using Lornetec.Docx.Layout.Text;

internal static class AutofitParagraphIntrinsic
{
    /// <summary>
    /// Decodes surrogate pairs so astral characters are classified whole; code points below 0x80
    /// skip the slot lookup.
    /// </summary>
    private static bool ContainsEastAsian(string text, FontHint hint, bool rtl, bool hasRealEastAsianFont)
    {
        for (int i = 0; i < text.Length;)
        {
            (int codePoint, int length) = SurrogateScalar.DecodeAt(text, i);
            if (codePoint >= 0x80
                && ScriptRunSegmenter.SlotFor(codePoint, hint, rtl, hasRealEastAsianFont) == ScriptRunSegmenter.Slot.EastAsia)
            {
                return true;
            }

            i += length;
        }

        return false;
    }

    /// <summary>
    /// Superscript and subscript runs are measured at the scaled font size; baseline runs pass
    /// through unchanged.
    /// </summary>
    private static RunProperties ScriptScaled(RunProperties runStyle)
    {
        if (runStyle.VertAlign == VerticalAlignment.Baseline)
        {
            return runStyle;
        }

        RunProperties scaled = runStyle with { FontSize = VertAlignMetrics.ScaledFontSize(runStyle.FontSize) };
        return scaled;
    }

    public static IntrinsicWidth Measure(ParagraphModel paragraph, LayoutContext ctx)
    {
        var properties = paragraph.Properties;
        LayoutCompatibility compatibility = ctx.Compatibility;
        double paragraphStart = Math.Max(0, properties.StartIndent);
        // Legacy mode keeps only a negative first-line indent, so a positive one cannot widen the
        // result. Legacy hanging indents also start continuation lines at the first-line start.
        // Example: start 36, first-line -18 gives firstLineStart 18, with continuation at 18
        // (legacy) or 36 (otherwise).
        double firstLineIndent = compatibility.AutofitIntrinsicLegacyMeasure
            ? Math.Min(0, properties.FirstLineIndent)
            : properties.FirstLineIndent;
        double firstLineStart = Math.Max(0, properties.StartIndent + firstLineIndent);
        bool hangingIndent = properties.FirstLineIndent < 0 && compatibility.AutofitIntrinsicLegacyMeasure;
        double continuationStart = hangingIndent ? firstLineStart : paragraphStart;

        double sMaxContent = 0;
        double sMinContent = 0;
        double current = 0;
        double pendingRunStretch = 0;
        double pendingTrailingWhitespace = 0;
        double lineStart = firstLineStart;
        bool hasContent = false;
        bool crossedText = false;
        bool labelPlaced = false;
        MathComposer? autofitMath = null;
        foreach (var inline in paragraph.Inlines)
        {
            // labelPlaced stays true for exactly one inline, so the label tab case only applies to
            // a tab directly after a label.
            bool previousInlineWasLabel = labelPlaced;
            labelPlaced = false;

            switch (inline)
            {
                case TextRun run when run.Properties?.Vanish == true:
                    break;
                // A label counts only before any content or tab. Centered labels add half their
                // width, right-aligned labels add nothing and all others add their full width.
                case TextRun run when run.IsNumberingLabel
                    && !string.IsNullOrEmpty(run.Text)
                    && !hasContent
                    && !crossedText:
                {
                    string label = SymbolMarkerText.Resolve(run.Text!, run.Properties, ctx.Fonts);
                    double measured = ctx.MeasureText(label, ScriptScaled(run.Properties!));
                    lineStart += run.LabelAlignment switch
                    {
                        NumberAlignment.Center => measured / 2,
                        NumberAlignment.Right => 0,
                        _ => measured,
                    };
                    labelPlaced = true;
                    break;
                }
                case ImageRunModel image when image.IsNumberingLabel
                    && !hasContent
                    && !crossedText:
                    lineStart += image.WidthPoints;
                    labelPlaced = true;
                    break;
                case TextRun run when !string.IsNullOrEmpty(run.Text):
                    RunProperties runStyle = ScriptScaled(run.Properties!);
                    MeasureText(run.Text!, runStyle);
                    break;
                case ImageRunModel image:
                    AccumulateWord(InlineObjectFootprint.Of(image, ctx).Width);
                    break;
                case InlineTextBoxModel textBox:
                    AccumulateWord(InlineObjectFootprint.Of(textBox, ctx).Width);
                    break;
                case InlineShapeModel inlineShape:
                    AccumulateWord(InlineObjectFootprint.Of(inlineShape, ctx).Width);
                    break;
                case OMathModel oMath:
                    double mathWidth = ComposeMathWidth(oMath);
                    AccumulateWord(mathWidth);
                    break;
                // A custom mark is measured as an empty string; a reference with null properties
                // is not measured.
                case NoteReferenceModel reference when reference.Properties is { Vanish: false }:
                    MeasureChunk(
                        reference.CustomMark
                            ? string.Empty
                            : OrdinalFormatter.FormatValue(reference.Format, reference.Number, new List<Diagnostic>(), reference.SourcePath),
                        ScriptScaled(reference.Properties),
                        isWhitespace: false,
                        breakBefore: false);
                    break;
                case Break breakRun when breakRun.RunProperties?.Vanish != true:
                    FinishLine();
                    break;
                case Tab when previousInlineWasLabel:
                    lineStart = LabelEnd(lineStart);
                    break;
                case Tab:
                case PositionalTab:
                    CommitWord();
                    // Any trailing whitespace before the tab is kept, and the tab advances to the
                    // next stop from its absolute position. Example: interval 36, lineStart 0,
                    // current 50 gives stop 72, an advance of 22. CommitWord first ends the word
                    // so the tab breaks the stretch.
                    double tabOrigin = lineStart + current + pendingTrailingWhitespace;
                    current += pendingTrailingWhitespace + (TabStop(tabOrigin) - tabOrigin);
                    pendingTrailingWhitespace = 0;
                    crossedText = true;
                    break;
                case SoftHyphen:
                    break;
            }
        }

        // Flushes the last word and line, since no Break follows them.
        FinishLine();
        if (!hasContent)
        {
            return new IntrinsicWidth(0, 0);
        }

        double trailingIndent = Math.Max(0, properties.EndIndent);
        // The maximum is raised to at least the minimum, so a long single word never reports max
        // below min.
        return new IntrinsicWidth(
            sMinContent + trailingIndent,
            Math.Max(sMinContent, sMaxContent) + trailingIndent);

        // The first word is measured from lineStart, which includes the label or first-line
        // offset. Later words could wrap, so they are measured from the continuation start.
        void CommitWord()
        {
            if (pendingRunStretch > 0)
            {
                sMinContent = Math.Max(
                    sMinContent,
                    (hasContent ? continuationStart : lineStart) + pendingRunStretch);
                hasContent = true;
                pendingRunStretch = 0;
            }
        }

        void FinishLine()
        {
            CommitWord();
            // Only lines that reached text count toward the maximum; pending trailing whitespace
            // is not part of current, so it is excluded.
            if (crossedText)
            {
                sMaxContent = Math.Max(sMaxContent, lineStart + current);
            }

            current = 0;
            pendingTrailingWhitespace = 0;
            crossedText = false;
            lineStart = continuationStart;
        }

        double TabStop(double x)
        {
            // 36 points stands in when the document default is non-positive. The 1e-9 makes an
            // exact stop move to the next one: x = 36 gives 72.
            double interval = ctx.Document.DefaultTabStop > 0 ? ctx.Document.DefaultTabStop : 36;
            return (Math.Floor(x / interval + 1e-9) + 1) * interval;
        }

        double LabelEnd(double x)
        {
            // With a hanging indent, a label ending before the paragraph start jumps to that
            // start; otherwise it goes to the next tab stop.
            return properties.FirstLineIndent < 0 && x < paragraphStart - 1e-6 ? paragraphStart : TabStop(x);
        }

        // Inline objects add to the current stretch without committing first, so they join
        // adjacent text into one unbreakable width. Zero widths are ignored.
        void AccumulateWord(double w)
        {
            if (w <= 0)
            {
                return;
            }

            current += pendingTrailingWhitespace + w;
            pendingTrailingWhitespace = 0;
            pendingRunStretch += w;
            crossedText = true;
        }

        void MeasureText(string text, RunProperties runStyle)
        {
            // Text with no East Asian characters is measured in plain chunks with no extra break
            // points. Otherwise each script segment is split into wrap units, and East Asian units
            // may break before themselves.
            if (!ContainsEastAsian(text, runStyle.FontHint, runStyle.Rtl, runStyle.RealEastAsianFontFamily is not null))
            {
                MeasureMeasurementChunks(
                    TextTokenizer.TextChunks(text, compatibility.NbspGluesAdjacentSpaces),
                    runStyle,
                    static _ => false);
                return;
            }

            foreach (ScriptRunSegmenter.Segment segment in ScriptRunSegmenter.Segments(
                text,
                runStyle.FontHint,
                runStyle.Rtl,
                runStyle.RealEastAsianFontFamily is not null))
            {
                bool eastAsian = segment.Slot == ScriptRunSegmenter.Slot.EastAsia;
                foreach (TextTokenizer.WrapUnit unit in TextTokenizer.WrapUnits(
                    text.Substring(segment.Start, segment.Length),
                    eastAsian,
                    compatibility.UnicodeDashLineBreaks,
                    compatibility.NbspGluesAdjacentSpaces))
                {
                    MeasureChunk(
                        unit.Text,
                        runStyle,
                        unit.IsWhitespace,
                        eastAsian && unit.BreakBefore);
                }
            }
        }

        void MeasureMeasurementChunks(
            IEnumerable<string> chunks,
            RunProperties runStyle,
            Func<string, bool> breakBefore)
        {
            foreach (string chunk in chunks)
            {
                MeasureChunk(
                    chunk,
                    runStyle,
                    TextTokenizer.IsWhitespace(chunk),
                    breakBefore(chunk));
            }
        }

        void MeasureChunk(
            string chunk,
            RunProperties runStyle,
            bool isWhitespace,
            bool breakBefore)
        {
            double measured = ctx.MeasureText(chunk, runStyle);
            // Whitespace ends a word. Whitespace before any text on the line is dropped; later
            // whitespace is held and added only if more content follows.
            if (isWhitespace)
            {
                CommitWord();
                if (crossedText)
                {
                    pendingTrailingWhitespace += measured;
                }

                return;
            }

            if (breakBefore)
            {
                CommitWord();
            }

            current += pendingTrailingWhitespace + measured;
            pendingTrailingWhitespace = 0;
            pendingRunStretch += measured;
            crossedText = true;
        }

        MathComposer MathIntrinsicComposer()
        {
            // The math composer is created lazily, at most once per Measure call.
            autofitMath ??= new MathComposer(ctx.Fonts, ctx.Document.Math, new List<Diagnostic>());

            return autofitMath;
        }

        double ComposeMathWidth(OMathModel oMath)
        {
            // Math uses its own font size when it has one, falling back to the paragraph mark
            // size.
            double baseSize = oMath.Style?.FontSize ?? paragraph.MarkRunProperties.FontSize;

            return MathIntrinsicComposer().ComposeZone(oMath.Children, baseSize, false).Width;
        }
    }
}
