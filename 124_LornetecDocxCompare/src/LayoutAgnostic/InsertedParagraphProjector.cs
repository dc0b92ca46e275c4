using System.Collections.Generic;
using System.Linq;
using Lornetec.Xml;
using Lornetec.Docx.Schema;

namespace Lornetec.Docx.Compare.LayoutAgnostic
{
    /// <summary>
    /// Projects atoms inserted by the paragraph LCS into the target document. Entirely new paragraphs are
    /// added as new paragraphs with inserted paragraph marks; paragraphs absent from the target are anchored
    /// next to the neighbouring insertion so that the fine change remains in its logical position.
    /// </summary>
    internal sealed class InsertedParagraphProjector
    {
        private readonly RevisionMarkupFactory _markup;
        private readonly ParagraphStyleSourceMap _styleSources;
        private readonly bool _structureFromPdf;
        private readonly IReadOnlyDictionary<XElement, ParagraphUnit> _structureUnitBySource;

        public InsertedParagraphProjector(RevisionMarkupFactory markup, ParagraphStyleSourceMap styleSources, bool structureFromPdf, IReadOnlyDictionary<XElement, ParagraphUnit> structureUnitBySource = null)
        {
            _markup = markup;
            _styleSources = styleSources;
            _structureFromPdf = structureFromPdf;
            _structureUnitBySource = structureUnitBySource ?? new Dictionary<XElement, ParagraphUnit>();
        }

        /// <summary>
        /// Emits inserted paragraphs between the two anchor paragraphs. At least one anchor is required.
        /// Returns the last paragraph emitted, or null when no unit in <paramref name="units"/> has text.
        /// </summary>
        public XElement InsertParagraphs(IEnumerable<ParagraphUnit> units, XElement previousParagraph, XElement nextParagraph, bool preserveParagraphSpacing = true)
        {
            var list = units.Where(u => !string.IsNullOrEmpty(u.Text)).ToList();
            if (list.Count == 0)
                return null;
            var priorSibling = previousParagraph;
            // The previous anchor's layout takes priority; the next anchor is used only when the
            // previous one has no structure unit.
            var anchorUnit = GetStructureUnit(previousParagraph) ?? GetStructureUnit(nextParagraph);
            var sectionWidth = anchorUnit?.SectionWidthTwips ?? 0;
            // Only evaluated when there is a previous anchor, since isolation attaches a break to
            // that paragraph.
            var multiColumnBreak = priorSibling != null && ShouldIsolateMultiColumnBreak(list, priorSibling, anchorUnit)
                ? FindSectionProperties(priorSibling) : null;
            XElement lastInsertedParagraph = null;
            foreach (var unit in list)
            {
                var inserted = CreateInsertedParagraph(unit, sectionWidth, preserveParagraphSpacing);
                if (previousParagraph != null)
                {
                    previousParagraph.AddAfterSelf(inserted);
                    // The existing section break is moved past each inserted paragraph only when
                    // the run is not being isolated; isolation attaches its own breaks after the
                    // loop instead.
                    if (multiColumnBreak == null)
                        SectionBreakRelocator.MoveBreakPast(previousParagraph, inserted);
                }
                else if (nextParagraph != null)
                {
                    nextParagraph.AddBeforeSelf(inserted);
                }
                else
                {
                    throw new DocxCompareException("Cannot project inserted paragraph without an anchor.");
                }

                // Each inserted paragraph becomes the anchor for the next one, keeping the units
                // in their given order.
                previousParagraph = inserted;
                lastInsertedParagraph = inserted;
            }
            if (multiColumnBreak != null && lastInsertedParagraph != null)
                IsolateMultiColumnBreak(priorSibling, lastInsertedParagraph, multiColumnBreak);
            return lastInsertedParagraph;
        }

        private ParagraphUnit GetStructureUnit(XElement source)
            => source is not null && _structureUnitBySource.TryGetValue(source, out var unit) ? unit : null;

        /// <summary>
        /// Keep an inserted run as its own multi-column section. Text extraction flattens column order, so an
        /// insertion at the flowed anchor must not become part of every column on the enclosing page.
        /// </summary>
        private static bool ShouldIsolateMultiColumnBreak(IReadOnlyList<ParagraphUnit> units, XElement priorSibling, ParagraphUnit anchorUnit)
        {
            // Cannot place the inserted run in absolute space without a target width.
            if (anchorUnit is null)
                return false;
            if (!anchorUnit.SectionIsMultiColumn)
                return false;
            if (!Equals(priorSibling.Parent?.Name, XNames.W.body))
                return false;
            // The widest source line decides whether the inserted run needs its own section; zero
            // or negative widths mean no measured width, so the check stops here.
            var widest = units.Max(u => u.EffectiveWidthTwips);
            if (widest <= 0)
                return false;
            var column = anchorUnit.MinColumnWidthTwips;
            // Columns narrower than 1440 twips always isolate the run, whatever the fragment size,
            // because even a short insertion would wrap badly there.
            if (column > 0 && column < 1440)
                return true;
            // Tiny fragment inside a normal-width page: minimum-space wrap looks cleaner than the full
            // margin-to-margin shape. Anything sentence-sized stays in the document flow in any column.
            if (units.Count < 3 && units.Sum(u => u.Text.Length) < 200)
                return false;
            // Isolates only when the section is narrower than 60% of the widest source line; for a
            // 10000-twip line that means a section below 6000 twips.
            return anchorUnit.SectionWidthTwips < widest * 0.6;
        }

        private static void IsolateMultiColumnBreak(XElement priorSibling, XElement lastInserted, XElement sectionProperties)
        {
            // Reference equality decides whether the break found belongs to the prior sibling
            // itself or to a later paragraph or the body.
            var priorHasBreak = ReferenceEquals(
                priorSibling.Element(XNames.W.pPr)?.Element(XNames.W.sectPr), sectionProperties);
            if (!priorHasBreak)
            {
                // The prior sibling takes a copy of the original section so the content above
                // keeps its layout, and the original becomes continuous so the inserted run starts
                // without a page break.
                SectionBreakRelocator.AttachBreak(priorSibling, SectionBreakRelocator.CloneSectPr(sectionProperties));
                SectionBreakRelocator.SetContinuous(sectionProperties);
            }
            var exitProperties = SectionBreakRelocator.CloneSectPr(sectionProperties);
            // The exit section drops its column definition, so the inserted run is laid out as one
            // column and ends with a continuous break.
            exitProperties.Elements(XNames.W.cols).ToArray().Remove();
            SectionBreakRelocator.SetContinuous(exitProperties);
            SectionBreakRelocator.AttachBreak(lastInserted, exitProperties);
        }

        private static XElement FindSectionProperties(XElement paragraph)
        {
            var local = paragraph.Element(XNames.W.pPr)?.Element(XNames.W.sectPr);
            if (local != null)
                return local;
            // Walks forward to the first section properties, either on a later paragraph or as a
            // body-level sectPr, which is the section that encloses this paragraph.
            foreach (var sibling in paragraph.ElementsAfterSelf())
            {
                if (sibling.Name == XNames.W.sectPr)
                    return sibling;
                if (sibling.Name == XNames.W.p)
                {
                    var afterSibling = sibling.Element(XNames.W.pPr)?.Element(XNames.W.sectPr);
                    if (afterSibling != null)
                        return afterSibling;
                }
            }
            return null;
        }

        public XElement CreateInsertedParagraph(ParagraphUnit unit, int targetSectionWidthTwips = 0, bool preserveParagraphSpacing = true)
        {
            var paragraph = new XElement(XNames.W.p);
            SourceParagraphIds.CopyFrom(unit, paragraph);
            var styleSource = _styleSources.GetStyleSource(unit);
            var paragraphProperties = _styleSources.GetInsertedParagraphProperties(unit, styleSource, _structureFromPdf, preserveParagraphSpacing);
            if (paragraphProperties is not null)
            {
                paragraph.Add(paragraphProperties);
                // Indents are fitted only when properties were produced, since there is nothing to
                // reset otherwise.
                FitIndentJustifyToTarget(paragraph, targetSectionWidthTwips, unit.EffectiveWidthTwips);
            }
            var runProperties = ParagraphStyleSourceMap.GetFontRunProperties(styleSource);
            paragraph.Add(_markup.BuildInsertedContent(unit.Atoms, runProperties));
            return paragraph;
        }

        /// <summary>
        /// A narrower host section cannot contain the source's line justification plus its absolute indents;
        /// OOXML clamps the right indent to zero while stretching such a line, spraying the extra space between
        /// glyphs. The indents are reset unless the line keeps at least 60% of its original width.
        /// </summary>
        private static void FitIndentJustifyToTarget(XElement paragraph, int targetSectionWidthTwips, int sourceWidthTwips)
        {
            if (targetSectionWidthTwips <= 0 || sourceWidthTwips <= 0)
                return;
            var properties = paragraph.Element(XNames.W.pPr);
            if (properties is null)
                return;
            // Both widths are the target section width, so the effective width is that width less
            // this paragraph's own indents.
            var effectiveWidth = new SectionContext(targetSectionWidthTwips, targetSectionWidthTwips, IsMultiColumn: false)
                .EffectiveWidthFor(paragraph);
            // With a 5000-twip source line, indents are kept while at least 3000 twips remain.
            if (effectiveWidth >= 0.6 * sourceWidthTwips)
                return;
            properties.Elements(XNames.W.ind).ToArray().Remove();
            // The zeroed indent is inserted at its schema position within the paragraph properties
            // rather than appended.
            properties.InsertInWmlOrder(new XElement(XNames.W.ind,
                new XAttribute(XNames.W.left, 0),
                new XAttribute(XNames.W.right, 0),
                new XAttribute(XNames.W.firstLine, 0)), XNames.W.CT_PPr);
        }
    }
}
