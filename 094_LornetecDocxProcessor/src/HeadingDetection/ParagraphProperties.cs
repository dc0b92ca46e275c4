/*
 * Turns each body paragraph of a DOCX document into a record of features for heading detection:
 * text length, font-size statistics, emphasis proportions, indentation, list and math flags,
 * alignment and a dominant style name. From computes these features for every body paragraph and
 * drops those without text unless the auto-heading detector accepts them. It then makes a pairwise
 * pass and a triplewise pass that set context flags comparing each paragraph with its neighbours.
 * Only From sets those private-set context properties, so a record made by
 * GetBasicParagraphProperties alone keeps them at their defaults.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Lornetec.Docx.Format;
using Lornetec.Docx.Format.Styles;
using Lornetec.Docx.Format.Utils;
using Lornetec.Docx.Schema;
using JetBrains.Annotations;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Xml;

namespace Lornetec.Docx.Processor.HeadingDetection
{
    [Serializable]
    internal class ParagraphProperties
    {
        private readonly IReadOnlyXElement paragraph;
        private readonly IReadOnlyCollection<RunProperties> runProperties;
        private readonly StyleKey styleKey;
        private readonly int textLength;
        private readonly double avgTextSize;
        private readonly int modeTextSize;
        private readonly bool containsNoLetters;
        private readonly int indentation;
        private readonly double propUnderlined;
        private readonly double propBold;
        private readonly double propItalic;
        private readonly double propCaps;
        private readonly bool hasListNumbering;
        private readonly bool isMathParagraph;

        /// <summary>
        /// Excluded from data-member serialization, along with ChildRunProperties, so only the
        /// feature values remain.
        /// </summary>
        [IgnoreDataMember]
        public IReadOnlyXElement Paragraph => paragraph;

        [IgnoreDataMember]
        public IReadOnlyCollection<RunProperties> ChildRunProperties => runProperties;

        public StyleKey StyleKey => styleKey;
        public int TextLength => textLength;
        public double AvgTextSize => avgTextSize;
        public int ModeTextSize => modeTextSize;
        public bool ContainsNoLetters => containsNoLetters;
        public int Indentation => indentation;
        public double ProportionUnderlined => propUnderlined;
        public double ProportionBold => propBold;
        public double ProportionItalic => propItalic;
        public double ProportionCaps => propCaps;
        public bool HasListNumbering => hasListNumbering;
        public bool IsMathParagraph => isMathParagraph;

        public string PrimaryStyle { get; }

        public string Alignment { get; private set; }
        public bool AlignmentChanged { get; private set; }
        public bool StyleKeyChanged { get; private set; }
        public bool HasLessEmphasisThanPreviousPara { get; private set; }
        public bool HasMoreEmphasisThanNextPara { get; private set; }
        public bool HasLessIndentThanNextPara { get; private set; }
        public bool NextParaHasListNumbering { get; private set; }

        private ParagraphProperties(
            IReadOnlyXElement paragraph,
            IEnumerable<RunProperties> runProperties,
            int textLength,
            double avgTextSize,
            int modeTextSize,
            bool containsNoLetters,
            int indentation,
            double propUnderlined,
            double propBold,
            double propItalic,
            double propCaps,
            bool hasListNumbering,
            bool isMathParagraph,
            string alignment,
            string primaryStyle)
        {
            this.paragraph = paragraph;
            this.runProperties = runProperties.ToReadOnlyCollection();
            this.textLength = textLength;
            this.avgTextSize = avgTextSize;
            this.modeTextSize = modeTextSize;
            this.containsNoLetters = containsNoLetters;
            this.indentation = indentation;
            this.propUnderlined = propUnderlined;
            this.propBold = propBold;
            this.propItalic = propItalic;
            this.propCaps = propCaps;
            this.hasListNumbering = hasListNumbering;
            this.isMathParagraph = isMathParagraph;
            PrimaryStyle = primaryStyle;
            Alignment = alignment;
            // StyleKey receives the whole instance, so it is built last, after every field it may
            // read has been assigned.
            styleKey = new StyleKey(this);
        }

        public static IEnumerable<ParagraphProperties> From(
            IReadOnlyDocxDocument document,
            AutoHeadingDetector autoHeadingDetector)
        {
            // Every w:p directly under w:body is measured; a paragraph with zero text length
            // survives only if IsAutoHeader returns true for it.
            var paragraphs = document.MainDocxPart.XRoot
                .Element(XNames.W.body)
                .AssertNotNull()
                .Elements(XNames.W.p)
                .Select(p => GetBasicParagraphProperties(p, document))
                .Where(p => p.TextLength >= 1 || autoHeadingDetector.IsAutoHeader(p))
                .ToList();

            // An empty list is returned at once, before the neighbour passes.
            if (!paragraphs.Any())
            {
                return paragraphs;
            }

            // Pairs are processed in order, so a missing alignment is inherited forward through a
            // run of unaligned paragraphs: for A (center), B (null), C (null), B takes center and
            // then C takes B's new value. The first paragraph never gets previous-side flags and
            // the last never gets next-side flags.
            foreach (var (prev, next) in paragraphs.SelectPairwise())
            {
                next.Alignment = next.Alignment ?? prev.Alignment;

                next.StyleKeyChanged = prev.StyleKey != next.StyleKey;
                next.HasLessEmphasisThanPreviousPara = next.StyleKey.HasLessEmphasisThan(prev.StyleKey);
                prev.HasMoreEmphasisThanNextPara = prev.StyleKey.HasMoreEmphasisThan(next.StyleKey);
                prev.HasLessIndentThanNextPara = prev.Indentation < next.Indentation;
                prev.NextParaHasListNumbering = next.HasListNumbering;
            }

            // A paragraph is marked only when its alignment differs from both neighbours, e.g. a
            // centered paragraph between two left-aligned ones; a change on one side only does not
            // count.
            foreach (var (prev, cur, next) in paragraphs.SelectTriplewise())
            {
                cur.AlignmentChanged = prev.Alignment != cur.Alignment && cur.Alignment != next.Alignment;
            }

            return paragraphs;
        }

        /// <summary>
        /// Only direct w:r children are read as runs, and runs for which RunProperties.From returns
        /// null are discarded; a missing pStyle falls back to "Default".
        /// </summary>
        internal static ParagraphProperties GetBasicParagraphProperties([NotNull] IReadOnlyXElement paragraph, IReadOnlyDocxDocument document)
        {
            var runProps = paragraph.Elements(XNames.W.r)
                .Select(r => RunProperties.From(r, document))
                .WhereNotNull()
                .ToList();

            var hasListNumbering = paragraph
                .Element(XNames.W.pPr)
                ?.Element(XNames.W.numPr) != null;

            var alignment = paragraph.Element(XNames.W.pPr)?.Element(XNames.W.jc)?.Attribute(XNames.W.val)?.Value;
            var pStyle = paragraph.Element(XNames.W.pPr)?.Element(XNames.W.pStyle)?.AttributeValue(XNames.W.val) ??
                         "Default";

            // A paragraph with no usable runs gets fixed defaults instead of measured values,
            // which also keeps the divisions by textLength below from running.
            if (!runProps.Any())
            {
                return ForEmptyParagraph(paragraph, hasListNumbering, alignment, pStyle);
            }

            // The length counts every w:t descendant, while the run-based sums below cover only
            // the direct runs collected above.
            var textLength = paragraph.Descendants(XNames.W.t).Select(t => t.Value).StringConcat().Length;
            var containsNoLetters = runProps.All(r => r.ContainsNoLetters);

            // The average is weighted by text length. For example, 10 characters at size 24 and 30
            // at size 20 over a length of 40 give (240 + 600) / 40 = 21. The mode picks the size
            // covering the most characters, here 20.
            var avgTextSize = (double)runProps.Sum(r => r.TextLength * r.TextSize) / textLength;
            var modeTextSize = runProps.GroupBy(r => r.TextSize).ArgMax(g => g.Sum(x => x.TextLength)).Key;

            var indent = document.MainDocxPart.EffectiveStyleDefinitionsCache.GetEffectiveParagraphProperties(paragraph)
                .GetValueOrDefault<Indent>();
            // Indentation comes from the effective paragraph properties, so inherited style values
            // count; it is converted to points and is 0 when no indent is defined.
            var indentation = indent != null ? Conversions.GetIndentInPts(indent) : 0;

            // Each proportion is the share of characters in runs with that flag, e.g. 10 bold
            // characters out of 40 give 0.25.
            var propUnderlined = (double)runProps.Where(r => r.IsUnderlined).Sum(r => r.TextLength) / textLength;
            var propBold = (double)runProps.Where(r => r.IsBold).Sum(r => r.TextLength) / textLength;
            var propItalic = (double)runProps.Where(r => r.IsItalic).Sum(r => r.TextLength) / textLength;
            var propCaps = (double)runProps.Where(r => r.IsCaps).Sum(r => r.TextLength) / textLength;

            var isMathParagraph = paragraph.Descendants(XNames.M.oMath).Any();

            // The primary style is the run style name that covers the most characters; the
            // paragraph's own pStyle is used only for empty paragraphs.
            var primaryStyle = runProps.GroupBy(r => r.PrimaryStyleName).ArgMax(g => g.Sum(x => x.TextLength)).Key;

            return new ParagraphProperties(
                paragraph,
                runProps,
                textLength,
                avgTextSize,
                modeTextSize,
                containsNoLetters,
                indentation,
                propUnderlined,
                propBold,
                propItalic,
                propCaps,
                hasListNumbering,
                isMathParagraph,
                alignment,
                primaryStyle);
        }

        public override string ToString()
        {
            var text = Paragraph.Descendants(XNames.W.t).Select(t => t.Value).StringConcat();
            // Shows at most the first 30 characters of the paragraph text.
            return text.Length > 30 ? text.Substring(0, 30) : text;
        }

        private static ParagraphProperties ForEmptyParagraph(
            IReadOnlyXElement paragraph,
            bool hasListNumbering,
            string alignment,
            string pStyle)
        {
            // Empty paragraphs are treated as size-12 text with no letters, no emphasis and no
            // indentation, and they keep their list flag, alignment and pStyle name.
            return new ParagraphProperties(
                paragraph: paragraph,
                runProperties: new List<RunProperties>(),
                textLength: 0,
                avgTextSize: 12,
                modeTextSize: 12,
                containsNoLetters: true,
                indentation: 0,
                propUnderlined: 0,
                propBold: 0,
                propItalic: 0,
                propCaps: 0,
                hasListNumbering: hasListNumbering,
                isMathParagraph: false,
                alignment: alignment,
                primaryStyle: pStyle);
        }
    }
}
