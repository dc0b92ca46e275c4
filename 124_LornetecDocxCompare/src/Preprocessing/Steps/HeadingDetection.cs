/*
 * In Latest compatibility mode only, wraps each paragraph that HeadingDetector reports as a
 * heading start in a pair of DR marker elements: headingStart goes first among its content and
 * headingEnd goes last. Postprocess strips every marker from the main part whatever the mode,
 * which does nothing if none were added.
 */
using Lornetec.Docx.Compare.Config;
using Lornetec.Docx.Format;
using Lornetec.Docx.Processor.HeadingDetection;
using Lornetec.Docx.Schema;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Xml;

namespace Lornetec.Docx.Compare.Preprocessing.Steps;

internal class HeadingDetection(PreprocessingContext context) : IProcessingStep
{
    private readonly DocxCompareConfig _config = context.DocxCompareConfig;

    public void Preprocess(DocxDocument document)
    {
        if (_config.DocxCompareCompatibilityMode is not DocxCompareCompatibilityMode.Latest)
        {
            return;
        }

        // Each returned element is asserted to be a w:p before it is marked.
        var headingStartParagraphs = HeadingDetector.FindHeadingParagraphs(document);

        foreach (XElement paragraph in headingStartParagraphs)
        {
            Assert.That(paragraph.Name == XNames.W.p, "expected a paragraph");

            var paragraphProperties = paragraph.Element(XNames.W.pPr);

            // w:pPr stays the first child of the paragraph, so the start marker goes right after
            // it. Without a pPr, the marker becomes the first child.
            if (paragraphProperties is not null)
            {
                paragraphProperties.AddAfterSelf(new XElement(DR.headingStart));
            }
            else
            {
                paragraph.AddFirst(new XElement(DR.headingStart));
            }

            // The end marker is appended as the last child, after all runs.
            paragraph.Add(new XElement(DR.headingEnd));
        }
    }

    public void Postprocess(DocxDocument document)
    {
        var documentRoot = document.MainDocxPart.XRoot;
        documentRoot.Descendants(DR.headingStart).Remove();
        documentRoot.Descendants(DR.headingEnd).Remove();
    }
}
