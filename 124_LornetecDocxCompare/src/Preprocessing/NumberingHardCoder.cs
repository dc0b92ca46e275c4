/*
 * Replaces list numbering with literal text. Each numbered paragraph gets its effective paragraph
 * properties written out in full, without w:numPr, followed by a run holding the number and a tab;
 * afterwards w:numPr is stripped from a clone of the styles part, which then replaces the
 * original, so no style reapplies the numbering.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lornetec.Docx.Format;
using Lornetec.Docx.Format.Numbering;
using Lornetec.Docx.Format.Styles;
using Lornetec.Docx.Schema;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Xml;

namespace Lornetec.Docx.Compare.Preprocessing
{
    internal static class NumberingHardCoder
    {
        public static void ReplaceNumberingStylesWithActualNumbering(DocxDocument document)
        {
            var styleDefCache = document.MainDocxPart.EffectiveStyleDefinitionsCache;

            UuidUtils.AssignUuidsToMarkupInContentParts(document);

            // The paragraph and numbering pairs are gathered into a list before any edit, since
            // each paragraph's properties are replaced inside the loop.
            foreach (var (p, numPr) in document.ContentParts
                .SelectMany(part => NumberingUtils.GetNumberingsForParagraphs(part, document))
                .Select(p => ((XElement) p.Item1, p.Item2))
                .ToList())
            {
                var newParagraphProps = styleDefCache.GetEffectiveParagraphProperties(p).ToXElement();
                // The paragraph must already have a w:pPr; it is replaced by the resolved
                // properties from the style cache.
                p.Element(XNames.W.pPr).AssertNotNull().ReplaceWith(newParagraphProps);

                // Remove the numPr in the new paragraph props (we don't need it anymore).
                newParagraphProps.Element(XNames.W.numPr)?.Remove();

                // Add a numbering run after the paragraph props if the paragraph has a numbering instance with a value.
                if (numPr.HasValue())
                {
                    // Inserted directly after w:pPr, so the number text becomes the paragraph's
                    // first run.
                    newParagraphProps.AddAfterSelf(new XElement(XNames.W.r,
                        new XElement(XNames.W.t, numPr.Value),
                        new XElement(XNames.W.tab)));
                }
            }

            RemoveNumberingFromStyles(document);
        }

        private static void RemoveNumberingFromStyles(DocxDocument document)
        {
            var element = document.MainDocxPart.StylesPart?.XRoot;
            if (element == null)
            {
                return;
            }

            var cloned = element.Clone();
            cloned.Descendants(XNames.W.numPr).Remove();

            document.MainDocxPart.AddOrReplaceStylePart(cloned);
        }
    }
}
