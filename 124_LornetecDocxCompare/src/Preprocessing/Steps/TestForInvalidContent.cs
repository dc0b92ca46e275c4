/*
 * Rejects documents that embed outside or sub-document content. It scans the XML of every content
 * part for w:altChunk, w:subDoc or w:contentPart and throws DocxCompareException when it finds
 * one. It changes nothing, and postprocessing is empty.
 */
using System.Linq;
using Lornetec.Docx.Format;
using Lornetec.Docx.Schema;

namespace Lornetec.Docx.Compare.Preprocessing.Steps
{
    internal class TestForInvalidContent : IProcessingStep
    {
        public void Preprocess(DocxDocument document)
        {
            // We don't support some complex features like document
            // fragments or content parts.
            foreach (var part in document.ContentParts)
            {
                // The checks run in a fixed order for each part, so a part holding several of
                // these elements reports only the first kind matched.
                if (part.XRoot!.Descendants(XNames.W.altChunk).Any())
                {
                    throw new DocxCompareException("Unsupported document, contains w:altChunk");
                }
                if (part.XRoot.Descendants(XNames.W.subDoc).Any())
                {
                    throw new DocxCompareException("Unsupported document, contains w:subDoc");
                }
                if (part.XRoot.Descendants(XNames.W.contentPart).Any())
                {
                    throw new DocxCompareException("Unsupported document, contains w:contentPart");
                }
            }
        }

        public void Postprocess(DocxDocument document)
        {
        }
    }
}
