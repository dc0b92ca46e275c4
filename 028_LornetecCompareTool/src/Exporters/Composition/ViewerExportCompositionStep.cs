/*
 * Adds optional summary and changes-report pages to an exported redline, changed-pages or
 * track-changes document in the viewer context. ComposeAsync collects up to two page entries,
 * summary first, and hands them, with the primary document and target name, to
 * CompositionHelper.RunWithSafeFileName using the shared composer. A pre-generated summary page is
 * used when present; otherwise one is generated from the track-changes file. The changes report is
 * requested from the provider as docx. When nothing is requested, or nothing could be produced,
 * the primary document is returned unchanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using log4net;
using Lornetec.CompareRunner;
using Lornetec.CompareTool.Exporters.ChangesReport;
using Lornetec.CompareTool.Exporters.FileGeneration;
using Lornetec.Utilities.NetStandard.Files;

namespace Lornetec.CompareTool.Exporters.Composition
{
    /// <summary>
    /// Composition strategy for viewer/dialog contexts.
    /// Can generate summary pages on-demand as fallback if not pre-generated.
    /// </summary>
    public class ViewerExportCompositionStep : IExportCompositionStep
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(ViewerExportCompositionStep));
        private readonly ExportAdditionalPagesComposer _composer;
        private readonly IChangesReportProvider _changesReportProvider;

        public ViewerExportCompositionStep(ExportAdditionalPagesComposer composer, IChangesReportProvider changesReportProvider)
        {
            _composer = composer;
            _changesReportProvider = changesReportProvider;
        }

        public bool CanCompose(ExportType exportType)
        {
            switch (exportType)
            {
                case ExportType.Redline:
                case ExportType.ChangedPages:
                case ExportType.TrackChanges:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// A position of Skipped turns each page off. The changesReportContents value is passed
        /// through as the report request's Scope.
        /// </summary>
        public async Task<FilePath> ComposeAsync(
            FilePath primaryDocument,
            Utilities.NetStandard.Files.FileName targetFileName,
            ExportType exportType,
            AvailableFiles files,
            ComparisonMetadata comparisonMetadata,
            NewPagePosition summaryPosition,
            NewPagePosition changesReportPosition,
            string changesReportContents,
            CancellationToken ct)
        {
            // Check if additional pages are requested at all
            bool hasAdditionalPages = summaryPosition != NewPagePosition.Skipped || changesReportPosition != NewPagePosition.Skipped;
            // Returning early avoids any generation or composition work when both positions are
            // Skipped.
            if (!hasAdditionalPages)
            {
                return primaryDocument; // No additional pages needed
            }

            var summaryReports = new List<ExportAdditionalPagesComposer.SummaryReport>();

            // Add summary page (generate on-demand if needed)
            if (summaryPosition != NewPagePosition.Skipped)
            {
                var summaryPagePath = files.SummaryPage;
                // On-demand generation needs the track-changes file. With neither a pre-generated
                // page nor that file, the summary is dropped with a warning below. Exceptions from
                // generation are not caught here and reach the caller.
                if (summaryPagePath == null && files.TrackChanges != null)
                {
                    // On-demand generation as fallback
                    Log.Info($"Generating summary page on-demand for comparison {comparisonMetadata.ComparisonId} at position {summaryPosition}");
                    // Display names are preferred, and the original and revised file names are
                    // used when a display name is null.
                    summaryPagePath = await _composer.GenerateSummaryPageAsync(
                        comparisonMetadata.ComparisonId, 
                        files.TrackChanges,
                        comparisonMetadata.OriginalDisplayName ?? comparisonMetadata.OriginalFileName,
                        comparisonMetadata.RevisedDisplayName ?? comparisonMetadata.RevisedFileName,
                        comparisonMetadata.RedlineSettings,
                        summaryPosition, 
                        ct);
                }
                
                if (summaryPagePath != null)
                {
                    var summaryReport = new ExportAdditionalPagesComposer.SummaryReport(
                        comparisonMetadata.ComparisonId, summaryPosition, summaryPagePath);
                    summaryReports.Add(summaryReport);
                    Log.Info($"Added summary page to export at position {summaryPosition}");
                }
                else
                {
                    Log.Warn($"Summary page was requested at position {summaryPosition} but could not be generated. Export will proceed without summary page.");
                }
            }

            // Add changes report page
            if (changesReportPosition != NewPagePosition.Skipped
                && _changesReportProvider.IsAvailable)
            {
                // Unlike the summary, report failures are absorbed: any exception is logged as a
                // warning, and the export continues with whatever pages were already collected.
                try
                {
                    // The report is always requested in docx, whatever format the export itself
                    // uses.
                    var request = new ChangesReportRequest
                    {
                        ComparisonId = comparisonMetadata.ComparisonId,
                        Scope = changesReportContents,
                        Format = "docx"
                    };
                    var reportResult = await _changesReportProvider.GenerateAsync(request, ct);
                    // A null result, or a result without a content path, is treated as a failed
                    // generation and logged rather than thrown.
                    if (reportResult?.ContentPath != null)
                    {
                        var changesReport = new ExportAdditionalPagesComposer.SummaryReport(
                            comparisonMetadata.ComparisonId, changesReportPosition, reportResult.ContentPath);
                        summaryReports.Add(changesReport);
                        Log.Info($"Added changes report to export at position {changesReportPosition}");
                    }
                    else
                    {
                        Log.Warn($"Changes report was requested at position {changesReportPosition} but could not be generated. Export will proceed without changes report.");
                    }
                }
                catch (Exception ex)
                {
                    Log.Warn($"Changes report generation failed for {comparisonMetadata.ComparisonId}; exporting without it", ex);
                }
            }

            // Apply composition only if we have reports to add
            if (summaryReports.Count == 0)
            {
                // This covers the case where pages were requested but none could be produced, so
                // the primary document is returned as is.
                return primaryDocument;
            }

            // Entries are passed in the order they were added, with the summary before the changes
            // report.
            return CompositionHelper.RunWithSafeFileName(_composer, primaryDocument, targetFileName, summaryReports.ToArray());
        }
    }
}
