/*
 * Numbers each w:p in the main part with a DR.paragraphIndex attribute, in the order Descendants
 * yields them.
 */
using Lornetec.Docx.Format;
using Lornetec.Docx.Schema;
using Lornetec.Xml;

namespace Lornetec.Docx.Compare.Preprocessing.Steps;

internal class AddParagraphIndex : IProcessingStep
{
    public void Preprocess(DocxDocument document)
    {
        int paraIndex = 0;
        foreach (XElement? paraElem in document.MainDocxPart.XRoot.Descendants(XNames.W.p))
        {
            // The pre-increment makes the first paragraph 1, not 0.
            paraElem.Add(new XAttribute(DR.paragraphIndex, ++paraIndex));
        }
    }

    public void Postprocess(DocxDocument document)
    {
        // Nothing to do
    }
}
