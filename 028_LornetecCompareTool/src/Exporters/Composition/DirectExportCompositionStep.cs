/*
 * Adds a summary page to redline, changed-pages and track-changes exports. It reuses the supplied
 * summary page or generates one from the track-changes file. It then passes the primary document
 * and that single summary report, with the target file name, to
 * CompositionHelper.RunWithSafeFileName.
 */
using System.Threading;
using System.Threading.Tasks;
using Lornetec.CompareRunner;
using Lornetec.CompareTool.Exporters.FileGeneration;
using Lornetec.Utilities.NetStandard.Files;
namespace Lornetec.CompareTool.Exporters.Composition
{
    public class DirectExportCompositionStep : IExportCompositionStep
    {
        /// <summary>
        /// One composer both generates a missing summary page and performs the final composition.
        /// </summary>
        private readonly ExportAdditionalPagesComposer _composer;
        public DirectExportCompositionStep(ExportAdditionalPagesComposer composer)
        {
            _composer = composer;
        }
        public bool CanCompose(ExportType exportType)
        {
            return exportType == ExportType.Redline
                || exportType == ExportType.ChangedPages
                || exportType == ExportType.TrackChanges;
        }
        public async Task<FilePath> ComposeAsync(FilePath primaryDocument, FileName targetFileName, ExportType exportType, AvailableFiles files, ComparisonMetadata comparisonMetadata, NewPagePosition summaryPosition, NewPagePosition changesReportPosition, string changesReportContents, CancellationToken ct)
        {
            // A skipped summary leaves nothing to compose, so the primary document itself is the
            // result and no page is generated.
            if (summaryPosition == NewPagePosition.Skipped)
            {
                return primaryDocument;
            }
            FilePath summaryPage = files.SummaryPage;
            // Generating a page needs the track-changes file. Display names take precedence, and
            // file names are used only when a display name is null.
            if (summaryPage == null && files.TrackChanges != null)
            {
                summaryPage = await _composer.GenerateSummaryPageAsync(comparisonMetadata.ComparisonId, files.TrackChanges, comparisonMetadata.OriginalDisplayName ?? comparisonMetadata.OriginalFileName, comparisonMetadata.RevisedDisplayName ?? comparisonMetadata.RevisedFileName, comparisonMetadata.RedlineSettings, summaryPosition, ct);
            }
            var summaryReport = new ExportAdditionalPagesComposer.SummaryReport(comparisonMetadata.ComparisonId, summaryPosition, summaryPage);
            return CompositionHelper.RunWithSafeFileName(_composer, primaryDocument, targetFileName, new[] { summaryReport });
        }
    }
}
