/*
 * Produces the bytes of a PDF with highlight paths overlaid by the qpdf-based highlighter. Paths
 * can be passed in directly or built for one side from a change list, which can be in memory or
 * loaded from a changes file. Every route ends in Export.
 */
using System.Threading;
using Lornetec.Utilities.NetStandard;
using Lornetec.Utilities.NetStandard.Files;
using Lornetec.PDF.Common;
using Lornetec.PDF.Common.Exports;
using Lornetec.PDF.Compare.Changes;
using Lornetec.PDF.PDFium.Helpers;
using Lornetec.PDF.Qpdf.Overlay;

namespace Lornetec.PDF.Compare.Highlights;

public class HighlightedPdfGenerator
{
    public static byte[] GetHighlightedPdf(
        FilePath filePath, 
        IEnumerable<PdfHighlightPath> paths, 
        CancellationToken? cancellationToken = null) =>
        Export(new PDFContentSource((string)filePath), paths, cancellationToken);
    
    /// <summary>
    /// In this file-based entry point, changes and moves come from the deserialized file, and the
    /// vanilla export flag is always false.
    /// </summary>
    public static byte[] GetHighlightedPdf(
            string changesFilePath,
            string originalFilePath,
            Side side,
            Colors? customColors = null,
            CancellationToken? cancellationToken = null)
    {
        var changeSet = ChangeSetSerializer.DeserializeChanges(changesFilePath);

        return GetHighlightedPdf(
            changeSet.Changes,
            new PDFContentSource(originalFilePath),
            side,
            customColors,
            false,
            changeSet.Moves,
            cancellationToken);
    }

    public static byte[] GetHighlightedPdf(
        IReadOnlyList<Change> changes,
        PDFContentSource originalFileDataSource,
        Side side,
        Colors? customColors = null,
        bool forceVanillaExport = false,
        IReadOnlyList<SerializedMove>? moves = null,
        CancellationToken? cancellationToken = null)
    {
        var builder = HighlightPdfPathsBuilder.From(customColors, forceVanillaExport);
        
        // A null moves list becomes an empty array, and ignored regions are always empty here.
        var changeSet = new ChangeSet(changes, IgnoredRegions.Empty, moves ?? Array.Empty<SerializedMove>());
        var highlightPaths = builder.BuildExportData(changeSet, side);
        
        return Export(originalFileDataSource, highlightPaths, cancellationToken);
    }

    private static byte[] Export(PDFContentSource originalFileDataSource, IEnumerable<PdfHighlightPath> paths, 
        CancellationToken? cancellationToken = null)
    {
        // Each highlight path is reduced to its page index and path before it is handed over.
        return QpdfHighlighter.GetHighlightedBytes(originalFileDataSource,
            paths.Select(p => (p.PageIndex, p.Path)),
            cancellationToken);
    }
}
