/*
 * Walks the package's part graph depth first from the document and hands each image part whose
 * extension the dispatching cleaner supports to that cleaner, to scan it or to clean it. Scan and
 * Clean share one traversal shape through two Visit overloads, each starting with a fresh visited
 * set keyed by part URI, so a part reached through several relationships is handled once and
 * reference cycles end. Clean overwrites each supported image part with the cleaner's output;
 * other parts are only descended into.
 */
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Utilities.NetStandard.Files;
using DocumentFormat.OpenXml.Packaging;
using JetBrains.Annotations;
using Lornetec.Sweeper.Engine.Policies;
using Lornetec.Sweeper.Engine.Reports;
using Lornetec.Sweeper.Engine.Utils;

namespace Lornetec.Sweeper.Engine.Cleaners.Xlsx;

/// <summary>
/// Removes non-essential images embedded inside XLSX, through dispatching to the global
/// <see cref="Lornetec.Sweeper.Engine.Cleaners.IDispatchingCleaner"/>.
/// </summary>
[UsedImplicitly]
internal sealed class EmbeddedImages : IStep
{

    private readonly IDispatchingCleaner _cleaner;
    private readonly Config _config;

    public EmbeddedImages(IDispatchingCleaner cleaner, Config config)
    {
        _cleaner = cleaner;
        _config = config;
    }

    public void Scan(DocumentFormat.OpenXml.Packaging.SpreadsheetDocument doc, FileScanBuilder report)
    {
        var visited = new HashSet<Uri>();
        foreach (var part in GetChildParts(doc))
        {
            Visit(part, report, visited);
        }
    }

    public void Clean(
        IPolicy policy,
        DocumentFormat.OpenXml.Packaging.SpreadsheetDocument doc,
        FileCleaningBuilder report,
        XlsxCleaningContext ctx)
    {
        var visited = new HashSet<Uri>();
        foreach (var part in GetChildParts(doc))
        {
            Visit(part, report, visited);
        }
    }

    private void Visit(OpenXmlPart part, FileScanBuilder report, HashSet<Uri> visited)
    {
        // HashSet.Add returns false for a URI already seen, which stops repeated visits and loops.
        if (!visited.Add(part.Uri)) return;

        // Image parts are treated as leaves; their own child parts are not walked.
        if (part is ImagePart image)
        {
            var path = (FilePath)part.Uri.OriginalString;
            // Images in formats the cleaner does not support are skipped silently and produce no
            // report entry.
            if (!_cleaner.SupportedExtensions.Contains(path.Extension)) return;
            using var stream = part.GetStream();
            // The image is scanned as a child of the spreadsheet, identified by its path inside
            // the package.
            _cleaner.ScanChild(_config, report.Report, report.Path, path, stream.AsSeekable());
        }
        else
        {
            foreach (var child in GetChildParts(part))
            {
                Visit(child, report, visited);
            }
        }
    }

    private void Visit(OpenXmlPart part, FileCleaningBuilder report, HashSet<Uri> visited)
    {
        if (!visited.Add(part.Uri)) return;

        if (part is ImagePart image)
        {
            var path = (FilePath)part.Uri.OriginalString;
            if (!_cleaner.SupportedExtensions.Contains(path.Extension)) return;
            // The image is read fully and its part stream closed before FeedData writes to that
            // same part, so reading and writing never overlap.
            byte[] inputBytes;
            using (var stream = part.GetStream())
            {
                inputBytes = stream.ReadFully();
            }
            using var inputStream = new MemoryStream(inputBytes);
            using var cleaned = _cleaner.CleanChild(_config, report.Report, report.Path, path, inputStream);
            // FeedData replaces the part's content with the cleaned stream.
            image.FeedData(cleaned);
        }
        else
        {
            foreach (var child in GetChildParts(part))
            {
                Visit(child, report, visited);
            }
        }
    }

    /// <summary>
    /// Relationship errors are swallowed both per part and for the whole list, so a broken
    /// relationship only removes that branch from the walk instead of stopping it.
    /// </summary>
    private static List<OpenXmlPart> GetChildParts(OpenXmlPartContainer part)
    {
        var children = new List<OpenXmlPart>();
        try
        {
            foreach (var rel in part.Parts)
            {
                try { children.Add(rel.OpenXmlPart); }
                catch (InvalidOperationException) { }
            }
        }
        catch (InvalidOperationException) { }
        return children;
    }
}
