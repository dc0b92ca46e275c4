/*
 * Moves the single body-level w:sectPr into a new empty paragraph appended at the end of the body,
 * nested as w:p/w:pPr/w:sectPr. Postprocess reverses this: it takes the sectPr from the last such
 * paragraph, appends it to the body and drops that paragraph.
 */
using System.Collections.Generic;
using System.Linq;
using Lornetec.Docx.Format;
using Lornetec.Docx.Schema;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Xml;

namespace Lornetec.Docx.Compare.Preprocessing.Steps
{
    internal class TransformLastSectPr : IProcessingStep
    {
        public void Preprocess(DocxDocument document)
        {
            var body = document.MainDocxPart.XRoot!.Element(XNames.W.body)!;
            var sectionProperties = body.Elements(XNames.W.sectPr).ToList();
            // Two or more direct sectPr children of the body count as an invalid document, and
            // none means there is nothing to move.
            if (sectionProperties.Count > 1) throw new DocxCompareException("Invalid document");
            var sectionProperty = sectionProperties.LastOrDefault();
            if (sectionProperty is null) return;
            
            sectionProperty.Remove();

            var pPr = new XElement(XNames.W.pPr, sectionProperty);
            var paragraph = new XElement(XNames.W.p, pPr);
            body.Add(paragraph);
        }

        public void Postprocess(DocxDocument document)
        {
            var body = document.MainDocxPart.XRoot!.Element(XNames.W.body)!;
            var paragraph = body.Elements(XNames.W.p).LastOrDefault(p => p.Elements(XNames.W.pPr).Elements(XNames.W.sectPr).Any());
            if (paragraph is null) return;
            
            // The paragraph must hold nothing but its pPr, because it is deleted whole below.
            Assert.That(paragraph.Elements().All(e => e.Name == XNames.W.pPr), "Expected no children in paragraph");

            // The sectPr is appended first, so it becomes the last child of the body before the
            // paragraph is removed.
            body.Add(paragraph.Element(XNames.W.pPr)!.Element(XNames.W.sectPr)!);
            paragraph.Remove();
        }
    }
}
