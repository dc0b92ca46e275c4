/*
 * Walks the relationship graph from the main document part and hands every image whose extension
 * the dispatching cleaner supports to that cleaner as a child file. Scan passes a seekable stream
 * over the image for reporting. Clean copies the image bytes into memory, runs the cleaner, and
 * feeds the cleaned stream back into the same part. Each call starts with a fresh set of visited
 * part URIs, so a part reached through several relationships is processed once.
 */
using Lornetec.Docx.Format;
using Lornetec.Sweeper.Engine.Policies;
using Lornetec.Sweeper.Engine.Reports;
using Lornetec.Sweeper.Engine.Utils;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Utilities.NetStandard.Files;

namespace Lornetec.Sweeper.Engine.Cleaners.Docx;

/// <summary>
/// A step for dispatching image cleanup for embedded images.
/// </summary>
internal sealed class EmbeddedImages : IStep
{
    /// <summary>
    /// The cleaner that receives image data, and the config passed to it on every child call.
    /// </summary>
    private readonly IDispatchingCleaner _cleaner;
    private readonly Config _config;

    public EmbeddedImages(IDispatchingCleaner cleaner, Config config)
    {
        _cleaner = cleaner;
        _config = config;
    }

    public void Scan(DocxDocument doc, FileScanBuilder report)
    {
        var relatedImages = new HashSet<Uri>();
        ProcessPart(doc.MainDocxPart, report, relatedImages);
    }

    public void Clean(IPolicy policy, DocxDocument doc, FileCleaningBuilder report)
    {
        var relatedImages = new HashSet<Uri>();
        ProcessPart(doc.MainDocxPart, report, relatedImages);
    }

    /// <summary>
    /// Recurses only through non-image parts. An image part is a leaf, and its own relationships
    /// are not followed.
    /// </summary>
    private void ProcessPart(DocxPart part, FileScanBuilder report, HashSet<Uri> seen)
    {
        foreach (var relatedPart in part.RelatedParts)
        {
            // The seen set records URIs before processing, which prevents repeated work and
            // endless recursion on shared or circular relationships.
            if (!seen.Add(relatedPart.Uri))
            {
                continue;
            }

            if (relatedPart.IsImagePart)
            {
                // The part URI's original string serves as the child file path, and its extension
                // decides whether the cleaner supports the image.
                var imagePath = (FilePath)relatedPart.Uri.OriginalString;
                if (_cleaner.SupportedExtensions.Contains(imagePath.Extension))
                {
                    using var stream = relatedPart.GetStream();
                    _cleaner.ScanChild(_config, report.Report, report.Path, imagePath, stream.AsSeekable());
                }
            }
            else
            {
                ProcessPart(relatedPart, report, seen);
            }
        }
    }

    /// <summary>
    /// Mirrors the scan traversal, with the same seen-set and extension rules, but rewrites the
    /// image parts it supports.
    /// </summary>
    private void ProcessPart(DocxPart part, FileCleaningBuilder report, HashSet<Uri> seen)
    {
        foreach (var relatedPart in part.RelatedParts)
        {
            if (!seen.Add(relatedPart.Uri))
            {
                continue;
            }

            if (relatedPart.IsImagePart)
            {
                var imagePath = (FilePath)relatedPart.Uri.OriginalString;
                if (_cleaner.SupportedExtensions.Contains(imagePath.Extension))
                {
                    // The image is read fully and its original stream disposed before the cleaned
                    // data is written back into the same part.
                    byte[] data;
                    using (var originalStream = relatedPart.GetStream())
                    {
                        data = originalStream.ReadFully();
                    }

                    using var stream = new MemoryStream(data);
                    using var cleanedStream = _cleaner.CleanChild(_config, report.Report, report.Path, imagePath, stream);
                    relatedPart.FeedData(cleanedStream);
                }
            }
            else
            {
                ProcessPart(relatedPart, report, seen);
            }
        }
    }
}
