/*
 * Builds AI-redline markdown for a comparison that ran as a background job. It looks the job up by
 * comparison id, reads the job's ideal-format changes data file as JSON text, and passes it to
 * AiRedlineMarkdownGenerator with options whose view type follows the job's comparison type. The
 * work is synchronous, and the result is wrapped in a completed task.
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
    public class BackgroundAiRedlineContentBuilder : IAiRedlineContentBuilder
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(BackgroundAiRedlineContentBuilder));
        /// <summary>
        /// The delegate is invoked on each call, so the tracker is obtained when content is
        /// generated rather than when this builder is constructed.
        /// </summary>
        private readonly Func<JobTracker> _jobTracker;

        public BackgroundAiRedlineContentBuilder(Func<JobTracker> jobTracker)
        {
            _jobTracker = jobTracker;
        }

        public Task<string> GenerateContentAsync(ComparisonId comparisonId,
            bool includeAllChanges,
            string title,
            FilePath? changeListPath = null,
            ComparisonDataFormat dataFormat = ComparisonDataFormat.Docx)
        {
            var key = comparisonId.Value;
            var job = _jobTracker().GetJob(key)
                      ?? throw new InvalidOperationException($"No background job found for comparison {key}");

            // A missing artifact entry, an empty path and a file no longer on disk all end in the
            // same exception, raised before any read.
            if (!job.ResultFiles.TryGetValue(ArtifactIdentifiers.IdealChangesData, out var idealDataPath)
                || string.IsNullOrEmpty(idealDataPath) || !File.Exists(idealDataPath))
            {
                throw new InvalidOperationException(
                    $"Ideal-format changes data is not available for comparison {key}; cannot generate AI-redline.");
            }

            var json = File.ReadAllText(idealDataPath);
            // Side-by-side jobs get the side-by-side view and every other comparison type gets
            // inline. All changes are included, with no operation-id filter.
            var options = new AiRedlineOptions
            {
                ViewType = job.ComparisonType == BackgroundComparisonType.SideBySide
                    ? ReportViewType.SideBySide
                    : ReportViewType.Inline,
                IncludeAll = true,
                VisibleOperationIds = null,
                Title = title
            };

            return Task.FromResult(AiRedlineMarkdownGenerator.Generate(json, options));
        }
    }
}
