/*
 * Builds a metadata dictionary for one file and returns it in the response. File-level metadata is
 * appended in every case.
 */
using System.Collections.Generic;
using Lornetec.CompareRunner.Messages;
using Lornetec.Docx.Format;
using Lornetec.Utilities.NetStandard.Files;

namespace Lornetec.CompareRunner.PDFCompare
{
    public class DocumentMetadataRequestHandler
    {
        public static DocumentMetadataResponse Handle(DocumentMetadataRequest req)
        {
            var filePath = req.FilePath;

            Dictionary<MetadataKey, string> metadata;
            // Only the exact Docx extension is opened, and the package is disposed right after its
            // metadata is read. Any other extension, other Word formats included, starts from an
            // empty dictionary and gets file metadata only.
            if (filePath.Extension == FileExtension.Docx)
            {
                using (var doc = DocxDocument.Open(filePath))
                {
                    metadata = MetadataReader.GetDocxMetadata(doc);
                }
            }
            else
            {
                metadata = new Dictionary<MetadataKey, string>();
            }

            metadata = MetadataReader.AppendFileMetadata(metadata, filePath);

            return new DocumentMetadataResponse(req) { Metadata = metadata };
        }
    }
}
