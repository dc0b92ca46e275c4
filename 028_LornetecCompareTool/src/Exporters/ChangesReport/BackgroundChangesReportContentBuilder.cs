/*
 * Produces changes-report content in a requested format for a background comparison job. The job
 * is found by comparison id through the tracker, and its ideal-format changes data file is read as
 * JSON text. ChangesReportContent.Generate then renders that text for the given format and
 * audience, with the view type taken from the job's comparison type. The work is synchronous and
 * is returned as a completed task.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Lornetec.CompareTool.BackgroundWorker.JobManagement;
using Lornetec.CompareTool.ComparisonDisplay.Services;
using Lornetec.CompareTool.Core;
using Lornetec.ComparisonData.Reporting;
using Lornetec.Utilities.NetStandard;
using Lornetec.Utilities.NetStandard.Files;
using log4net;

namespace Lornetec.CompareTool.Exporters.ChangesReport
{
    public class BackgroundChangesReportContentBuilder : IChangesReportContentBuilder
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(BackgroundChangesReportContentBuilder));
        /// <summary>
        /// Invoked per request, so the current tracker is resolved each time content is generated.
        /// </summary>
        private readonly Func<JobTracker> _jobTracker;

        public BackgroundChangesReportContentBuilder(Func<JobTracker> jobTracker)
        {
            _jobTracker = jobTracker;
        }

        public Task<string> GenerateContentAsync(ComparisonId comparisonId,
            string format,
            bool includeAllChanges,
            ChangesReportAudience audience,
            FilePath? changeListPath = null,
            ComparisonDataFormat dataFormat = ComparisonDataFormat.Docx)
        {
            var key = comparisonId.Value;
            var job = _jobTracker().GetJob(key)
                      ?? throw new InvalidOperationException($"No background job found for comparison {key}");

            // Throws before reading when the job has no ideal-data entry, the path is empty, or
            // the file is gone.
            if (!job.ResultFiles.TryGetValue(ArtifactIdentifiers.IdealChangesData, out var idealDataPath)
                || string.IsNullOrEmpty(idealDataPath) || !File.Exists(idealDataPath))
            {
                throw new InvalidOperationException(
                    $"Ideal-format changes data is not available for comparison {key}; cannot generate changes report.");
            }

            var json = File.ReadAllText(idealDataPath);
            // Only the view type is set: side-by-side jobs get the side-by-side view, and all
            // others get inline.
            var options = new ReportOptions
            {
                ViewType = job.ComparisonType == BackgroundComparisonType.SideBySide
                    ? ReportViewType.SideBySide
                    : ReportViewType.Inline
            };

            return Task.FromResult(ChangesReportContent.Generate(format, json, options, audience));
        }
    }
}
