using Lornetec.CompareRunner.Messages;
using Lornetec.Docx.Format;

namespace Lornetec.CompareRunner.PDFCompare
{
    public static class DocxContentCheckRequestHandler
    {
        public static DocxContentCheckResponse Handle(DocxContentCheckRequest req)
        {
            // The second argument is passed as true.
            using var doc = DocxDocument.Open(req.DocxFilePath, true);
            var xRoot = doc.MainDocxPart.XRoot; // xml (proper parsing of docx format is not the point of this)
            // Value gives the concatenated text of all elements, not the XML markup.
            string xmlString = xRoot.Value;

            return new DocxContentCheckResponse(req)
            {
                DocumentContent = xmlString
            };
        }
    }
}
