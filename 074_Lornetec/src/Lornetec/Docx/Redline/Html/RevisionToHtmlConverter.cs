/*
 * Builds a redline document from the revision file and settings and calls SetRevisionsToNull. It
 * then renders the document to HTML at outputPath and saves the document itself as redline.docx
 * through outputPath.WithFileName. The document is disposed when the method ends.
 */
using System.Xml.Linq;
using Lornetec.Docx.Common.Settings;
using Lornetec.Utilities.NetStandard.Files;

namespace Lornetec.Docx.Redline.Html
{
    public static class RevisionToHtmlConverter
    {
        public static void ConvertToHtml(
            FilePath revisionPath,
            FilePath outputPath,
            RedlineSettings redlineSettings)
        {
            using var document = RedlineGenerator.GenerateRedlineBase(revisionPath, redlineSettings);
            RedlineGenerator.SetRevisionsToNull(document);

            var html = RedlineHtmlFormatter.RenderHtml(document);
            html.Save((string)outputPath, SaveOptions.DisableFormatting);

            document.Save(outputPath.WithFileName(FileName.Parse("redline.docx")));
        }
    }
}
