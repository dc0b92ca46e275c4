/*
 * Adds a summary page to a background export of a redline, track-changes or changed-pages
 * document. CanCompose limits the step to those three export types. When the summary is wanted,
 * ComposeAsync takes a summary page already present in the available files, or generates one from
 * the track-changes file. It then hands that page as a single summary report to the composer
 * through CompositionHelper, which also bounds the output file name.
 */
using System.Threading;
using System.Threading.Tasks;
using Lornetec.CompareRunner;
using Lornetec.CompareTool.Exporters.FileGeneration;
using Lornetec.Utilities.NetStandard.Files;

namespace Lornetec.CompareTool.Exporters.Composition;

public class BackgroundExportCompositionStep : IExportCompositionStep
{
    private readonly ExportAdditionalPagesComposer _composer;

    public BackgroundExportCompositionStep(ExportAdditionalPagesComposer composer)
    {
        _composer = composer;
    }

    public bool CanCompose(ExportType exportType)
    {
        return exportType switch
        {
            ExportType.Redline => true,
            ExportType.TrackChanges => true,
            ExportType.ChangedPages => true,
            _ => false
        };
    }

    public async Task<FilePath> ComposeAsync(
        FilePath primaryDocument,
        FileName targetFileName,
        ExportType exportType,
        AvailableFiles? files,
        ComparisonMetadata? comparisonMetadata,
        NewPagePosition summaryPosition,
        NewPagePosition changesReportPosition,
        string? changesReportContents,
        CancellationToken ct)
    {
        // Returning here, before files or comparisonMetadata are touched, means both are
        // dereferenced only when a summary is wanted, and the primary document is returned
        // unchanged.
        if (summaryPosition == NewPagePosition.Skipped)
        {
            return primaryDocument;
        }

        var summaryPath = files!.SummaryPage;
        // A page is generated only when none was supplied and a track-changes file exists; if both
        // are missing, summaryPath stays null and is passed on as null. Display names fall back to
        // the stored file names.
        if (summaryPath == null && files.TrackChanges != null)
        {
            summaryPath = await _composer.GenerateSummaryPageAsync(
                comparisonMetadata!.ComparisonId,
                files.TrackChanges,
                comparisonMetadata.OriginalDisplayName ?? comparisonMetadata.OriginalFileName,
                comparisonMetadata.RevisedDisplayName ?? comparisonMetadata.RevisedFileName,
                comparisonMetadata.RedlineSettings,
                summaryPosition,
                ct);
        }

        var summaryReport = new ExportAdditionalPagesComposer.SummaryReport(
            comparisonMetadata!.ComparisonId,
            summaryPosition,
            summaryPath);

        return CompositionHelper.RunWithSafeFileName(_composer, primaryDocument, targetFileName, summaryReport);
    }
}
