using Lornetec.Docx.Format;
using Lornetec.Sweeper.Engine.Policies;
using Lornetec.Sweeper.Engine.Reports;
using Lornetec.Sweeper.Engine.Utils;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Utilities.NetStandard.Files;

namespace Lornetec.Sweeper.Engine.Cleaners.Docx;

/// <summary>
/// Embedded images in a DOCX file may contain zero or more source file metadata.
/// This step iterates over the (optionally) supported image subparts of a DOCX file, leveraging
/// the shared dispatching cleaner to clean any child metadata elements.
/// </summary>
/// <param name="cleaner">The dispatching cleaner instance</param>
/// <param name="config">The configuration passed to the child scans and cleanings</param>
internal sealed class EmbeddedImages(IDispatchingCleaner cleaner, Policies.Config config) : IStep
{
    public void Scan(DocxDocument doc, FileScanBuilder report)
    {
        // Parts can be reached through more than one relationship or form cycles; the visited set
        // makes each part processed once and keeps the recursion finite.
        HashSet<Uri> visited = new();
        Scan(doc.MainDocxPart, report, visited);
    }

    public void Clean(IPolicy policy, DocxDocument doc, FileCleaningBuilder report)
    {
        HashSet<Uri> visited = new();
        Clean(doc.MainDocxPart, report, visited);
    }

    private void Scan(DocxPart part, FileScanBuilder report, HashSet<Uri> visited)
    {
        foreach (var relatedPart in part.RelatedParts)
        {
            // Add returns false for a URI already seen, which skips that part.
            if (!visited.Add(relatedPart.Uri)) continue;
            if (relatedPart.IsImagePart)
            {
                FilePath path = relatedPart.Uri.OriginalString;
                // Images whose extension the dispatching cleaner does not handle are skipped
                // silently, with nothing reported.
                if (cleaner.SupportedExtensions.Contains(path.Extension))
                    using (var data = relatedPart.GetStream())
                    {
                        cleaner.ScanChild(config, report.Report, report.Path, path, data.AsSeekable());
                    }
            }
            else
                Scan(relatedPart, report, visited);
        }
    }

    private void Clean(DocxPart part, FileCleaningBuilder report, HashSet<Uri> visited)
    {
        foreach (var relatedPart in part.RelatedParts)
        {
            if (!visited.Add(relatedPart.Uri)) continue;
            if (relatedPart.IsImagePart)
            {
                FilePath path = relatedPart.Uri.OriginalString;
                if (cleaner.SupportedExtensions.Contains(path.Extension))
                {
                    byte[] data;
                    using (var originalData = relatedPart.GetStream())
                    {
                        // The part stream is read into memory and closed before FeedData writes
                        // back into that same part.
                        data = originalData.ReadFully();
                    }
                    using var originalStream = new MemoryStream(data);
                    using var modifiedStream = cleaner.CleanChild(
                        config,
                        report.Report,
                        report.Path,
                        path,
                        originalStream
                    );

                    // The cleaned stream replaces the image data, even when the child cleaner made
                    // no changes.
                    relatedPart.FeedData(modifiedStream);
                }
            }
            else
                Clean(relatedPart, report, visited);
        }
    }
}
